/*
 * Formats and rounds money and formats dates for SMS text. The money methods read the host
 * restaurant's currency settings from PluginContext on every call.
 */
using System;
using System.Threading;
using Brarovo.Framework.Common;

namespace Brarovo.Front.Api.DeliverySms
{
    public static class SmsTemplatesHelper
    {
        public static string MoneyToString(decimal value)
        {
            var currencySettings = PluginContext.Operations.GetHostRestaurant().Currency;
            // In NumberFormatInfo, patterns 1 and 3 are the two that put the symbol after the
            // amount, so needSpace is true for those. Patterns 0 and 2, which put the symbol
            // first, give false.
            var needSpace = (currencySettings.FormatInfo.CurrencyPositivePattern == 1 || currencySettings.FormatInfo.CurrencyPositivePattern == 3);

            return MoneyUtils.MoneyToStringWithCulture(
                value,
                currencySettings.FormatInfo.CurrencyDecimalDigits,
                currencySettings.MinimumDenomination,
                currencySettings.FormatInfo.CurrencySymbol,
                needSpace,
                null);
        }

        /// <summary>
        /// Rounds using the same currency decimal digits and minimum denomination that
        /// MoneyToString passes to MoneyUtils.
        /// </summary>
        public static decimal RoundMoney(decimal value)
        {
            var currencySettings = PluginContext.Operations.GetHostRestaurant().Currency;

            return MoneyUtils.MoneyRound(
                value,
                currencySettings.FormatInfo.CurrencyDecimalDigits,
                currencySettings.MinimumDenomination,
                false);
        }

        /// <summary>
        /// "g" is the current thread culture's short date plus short time pattern, so the same
        /// value prints differently under different cultures.
        /// </summary>
        public static string GeneralShortDateFormat(DateTime dateTime)
        {
            return dateTime.ToString("g", Thread.CurrentThread.CurrentCulture);
        }
    }
}
