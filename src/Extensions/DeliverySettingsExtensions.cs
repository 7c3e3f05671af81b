/*
 * Reports whether at least one of the SMS templates in the delivery settings holds text, treating
 * both null and empty as unset.
 */
using System;
using Brarovo.Front.Api.Data.Organization;

namespace Brarovo.Front.Api.DeliverySms.Extensions
{
    internal static class DeliverySettingsExtensions
    {
        /// <summary>
        /// Throws ArgumentNullException only for null settings, while SmsNotificationTemplates is
        /// read without a check. The || chain stops at the first non-empty template, so a set
        /// SumChange returns true without reading the other templates; all ten empty return false.
        /// </summary>
        public static bool IsAnySmsNotificationEnabled(this IDeliverySettings deliverySettings)
        {
            if (deliverySettings == null)
                throw new ArgumentNullException("deliverySettings");

            return !String.IsNullOrEmpty(deliverySettings.SmsNotificationTemplates.SumChange)
                || !String.IsNullOrEmpty(deliverySettings.SmsNotificationTemplates.ChangeToUnconfirmedStatus)
                || !String.IsNullOrEmpty(deliverySettings.SmsNotificationTemplates.ChangeToNewStatus)
                || !String.IsNullOrEmpty(deliverySettings.SmsNotificationTemplates.ChangeToWaitingStatus)
                || !String.IsNullOrEmpty(deliverySettings.SmsNotificationTemplates.ChangeToCookingStartedStatus)
                || !String.IsNullOrEmpty(deliverySettings.SmsNotificationTemplates.ChangeToCookingCompletedStatus)
                || !String.IsNullOrEmpty(deliverySettings.SmsNotificationTemplates.ChangeToOnWayStatus)
                || !String.IsNullOrEmpty(deliverySettings.SmsNotificationTemplates.ChangeToDeliveredStatus)
                || !String.IsNullOrEmpty(deliverySettings.SmsNotificationTemplates.ChangeToClosedStatus)
                || !String.IsNullOrEmpty(deliverySettings.SmsNotificationTemplates.ChangeToCancelledStatus);
        }
    }
}
