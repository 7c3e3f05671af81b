// Stand-in for Brarovo.Framework, the maker's shared library: the members the plug-in calls.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Brarovo.Framework.Localization
{
    /// <summary>Reads the strings embedded in an assembly under a resource base name.</summary>
    public sealed class Localizer
    {
        private readonly ResourceManager resources;

        private Localizer(string baseName, Assembly assembly)
        {
            resources = new ResourceManager(baseName, assembly);
        }

        /// <summary>The file name is the .resx that the embedded resources were built from.</summary>
        public static Localizer Create(string fileName, string baseName, Assembly assembly)
        {
            return new Localizer(baseName, assembly);
        }

        public string GetStringFromResources(string key)
        {
            return resources.GetString(key);
        }
    }
}

namespace Brarovo.Framework.Common
{
    public static class CollectionExtensions
    {
        public static bool In<T>(this T value, params T[] values) => values.Contains(value);

        public static bool NotIn<T>(this T value, params T[] values) => !values.Contains(value);

        public static T[] AsSequence<T>(this T item) => new[] { item };
    }

    public static class MoneyUtils
    {
        /// <summary>Rounds to a whole number of the minimum denomination (up when asked), then to the decimal digits.</summary>
        public static decimal MoneyRound(decimal value, int decimalDigits, decimal minimumDenomination, bool roundUp)
        {
            if (minimumDenomination > 0)
            {
                var units = value / minimumDenomination;
                value = (roundUp ? Math.Ceiling(units) : Math.Round(units, MidpointRounding.AwayFromZero)) * minimumDenomination;
            }
            return Math.Round(value, decimalDigits, MidpointRounding.AwayFromZero);
        }

        /// <summary>The rounded amount in the culture (the current one when null), with the currency symbol after it.</summary>
        public static string MoneyToStringWithCulture(decimal value, int decimalDigits, decimal minimumDenomination, string currencySymbol, bool needSpace, CultureInfo culture)
        {
            var amount = MoneyRound(value, decimalDigits, minimumDenomination, false).ToString("N" + decimalDigits, culture ?? CultureInfo.CurrentCulture);
            return amount + (needSpace ? " " : string.Empty) + currencySymbol;
        }
    }
}
