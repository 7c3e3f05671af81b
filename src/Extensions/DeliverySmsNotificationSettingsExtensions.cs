/*
 * Picks the template string for one SMS event type from a DeliverySmsNotificationTemplates object,
 * which has one property per event. GetDeliverySmsSendingEventType decides which event applies to
 * an order, and this method returns that event's text from the settings.
 */
using System;
using Brarovo.Front.Api.Data.Brd;

namespace Brarovo.Front.Api.DeliverySms.Extensions
{
    internal static class DeliverySmsNotificationSettingsExtensions
    {
        /// <summary>
        /// Returns the property as stored, so the result is null or empty when that event's
        /// template is unset. For example, ChangeToOnWayStatus returns
        /// notificationSettings.ChangeToOnWayStatus unchanged. Throws ArgumentNullException for
        /// null settings.
        /// </summary>
        public static string GetTemplate(this DeliverySmsNotificationTemplates notificationSettings,
            DeliverySmsSendingEventType sendingEventType)
        {
            if (notificationSettings == null)
                throw new ArgumentNullException("notificationSettings");

            // Every event type that GetDeliverySmsSendingEventType can return must have a case
            // here, or it falls through to the throw.
            switch (sendingEventType)
            {
                case DeliverySmsSendingEventType.ChangeToUnconfirmedStatus:
                    return notificationSettings.ChangeToUnconfirmedStatus;
                case DeliverySmsSendingEventType.ChangeToNewStatus:
                    return notificationSettings.ChangeToNewStatus;
                case DeliverySmsSendingEventType.ChangeToCookingStartedStatus:
                    return notificationSettings.ChangeToCookingStartedStatus;
                case DeliverySmsSendingEventType.ChangeToCookingCompletedStatus:
                    return notificationSettings.ChangeToCookingCompletedStatus;
                case DeliverySmsSendingEventType.ChangeToWaitingStatus:
                    return notificationSettings.ChangeToWaitingStatus;
                case DeliverySmsSendingEventType.ChangeToOnWayStatus:
                    return notificationSettings.ChangeToOnWayStatus;
                case DeliverySmsSendingEventType.ChangeToDeliveredStatus:
                    return notificationSettings.ChangeToDeliveredStatus;
                case DeliverySmsSendingEventType.ChangeToClosedStatus:
                    return notificationSettings.ChangeToClosedStatus;
                case DeliverySmsSendingEventType.ChangeToCancelledStatus:
                    return notificationSettings.ChangeToCancelledStatus;
                // Any other value, including an integer cast to the enum that names no member,
                // throws ArgumentOutOfRangeException with sendingEventType as the parameter name.
                default:
                    throw new ArgumentOutOfRangeException("sendingEventType");
            }
        }
    }
}
