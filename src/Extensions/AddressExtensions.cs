/*
 * Builds the one-line address that delivery texts show from the front's address. Each part that is
 * present goes through its own localized format, all parts go into one overall format, and spaces
 * and commas at either end are trimmed.
 */
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Localization.Resources;

namespace Brarovo.Front.Api.DeliverySms.Extensions
{
    internal static class AddressExtensions
    {
        /// <summary>
        /// The short address that texts show: city, street, house, building and flat, each only
        /// where the address has it.
        /// </summary>
        public static string ReducedStringView(this IAddress address)
        {
            // A null Street drops both the city and the street. The trim removes only separators
            // at the ends, such as those left when the first or last part is missing.
            return string.Format(
                DeliverySmsLocalResources.ReducedAddressStringViewFormat,
                FormatPart(DeliverySmsLocalResources.ReducedAddressCityFormat, address.Street?.City?.Name),
                FormatPart(DeliverySmsLocalResources.ReducedAddressStreetFormat, address.Street?.Name),
                FormatPart(DeliverySmsLocalResources.ReducedAddressHouseFormat, address.House),
                FormatPart(DeliverySmsLocalResources.ReducedAddressBuildingFormat, address.Building),
                FormatPart(DeliverySmsLocalResources.ReducedAddressFlatFormat, address.Flat)).Trim(' ', ',');
        }

        private static string FormatPart(string format, string part)
        {
            // Null and empty both give an empty part, without any of the part's format text.
            return string.IsNullOrEmpty(part) ? string.Empty : string.Format(format, part);
        }
    }
}
