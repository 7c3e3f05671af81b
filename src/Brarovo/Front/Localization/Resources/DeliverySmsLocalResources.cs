/*
 * Exposes the delivery SMS plug-in's localized strings as static properties. Each property asks
 * one shared Localizer for its key on every read rather than caching the text.
 */
using System.Reflection;
using Brarovo.Framework.Localization;

namespace Brarovo.Front.Localization.Resources
{
    public static class DeliverySmsLocalResources
    {
        /// <summary>
        /// Also used as the caption of the error message that the plug-in raises when the
        /// application domain reports an unhandled exception.
        /// </summary>
        public static string DeliverySms
        {
            get { return Localizer.GetStringFromResources("DeliverySms"); }
        }

        public static string DeliverySmsPluginCrashedFrontErrorMessage
        {
            get { return Localizer.GetStringFromResources("DeliverySmsPluginCrashedFrontErrorMessage"); }
        }

        public static string ReducedAddressBuildingFormat
        {
            get { return Localizer.GetStringFromResources("ReducedAddressBuildingFormat"); }
        }

        public static string ReducedAddressCityFormat
        {
            get { return Localizer.GetStringFromResources("ReducedAddressCityFormat"); }
        }

        public static string ReducedAddressFlatFormat
        {
            get { return Localizer.GetStringFromResources("ReducedAddressFlatFormat"); }
        }

        public static string ReducedAddressHouseFormat
        {
            get { return Localizer.GetStringFromResources("ReducedAddressHouseFormat"); }
        }

        public static string ReducedAddressStreetFormat
        {
            get { return Localizer.GetStringFromResources("ReducedAddressStreetFormat"); }
        }

        public static string ReducedAddressStringViewFormat
        {
            get { return Localizer.GetStringFromResources("ReducedAddressStringViewFormat"); }
        }
        /// <summary>
        /// Created once from the named .resx resource in the executing assembly. Although it is
        /// declared last, static initialization runs before any property here can read it.
        /// </summary>
        private static readonly Localizer Localizer = Localizer.Create("DeliverySmsLocalResources.resx", "Brarovo.Front.Api.DeliverySms.Resources.DeliverySmsLocalResources", Assembly.GetExecutingAssembly());
    }
}
