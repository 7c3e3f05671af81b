/*
 * Maps a delivery order to the SMS event type for its current state, and
 * DeliverySmsNotificationSettingsExtensions.GetTemplate turns that event type into a template
 * string. Most delivery statuses map one to one. A New order is refined by the statuses of its
 * non-deleted items into cooking completed, cooking started or plain new. Both item checks drop
 * deleted items before looking at statuses.
 */
using System;
using System.Linq;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Framework.Common;

namespace Brarovo.Front.Api.DeliverySms.Extensions
{
    internal static class DeliveryExtensions
    {
        /// <summary>
        /// Throws ArgumentNullException for a null delivery and ArgumentOutOfRangeException for any
        /// status without a case, so a new DeliveryStatus value needs a case added here.
        /// </summary>
        public static DeliverySmsSendingEventType GetDeliverySmsSendingEventType(this IDeliveryOrder delivery)
        {
            if (delivery == null)
                throw new ArgumentNullException("delivery");

            switch (delivery.DeliveryStatus)
            {
                case DeliveryStatus.Unconfirmed:
                    return DeliverySmsSendingEventType.ChangeToUnconfirmedStatus;
                case DeliveryStatus.New:
                    // Completed is checked before started, so an order with every live item
                    // printed or cooked reports cooking completed; only otherwise does any item at
                    // the kitchen report cooking started.
                    if (CheckDeliveryStatusIsCookingCompleted(delivery))
                    {
                        return DeliverySmsSendingEventType.ChangeToCookingCompletedStatus;
                    }

                    if (CheckDeliveryStatusIsCookingStarted(delivery))
                    {
                        return DeliverySmsSendingEventType.ChangeToCookingStartedStatus;
                    }

                    return DeliverySmsSendingEventType.ChangeToNewStatus;
                case DeliveryStatus.Waiting:
                    return DeliverySmsSendingEventType.ChangeToWaitingStatus;
                case DeliveryStatus.OnWay:
                    return DeliverySmsSendingEventType.ChangeToOnWayStatus;
                case DeliveryStatus.Delivered:
                    return DeliverySmsSendingEventType.ChangeToDeliveredStatus;
                case DeliveryStatus.Closed:
                    return DeliverySmsSendingEventType.ChangeToClosedStatus;
                case DeliveryStatus.Cancelled:
                    return DeliverySmsSendingEventType.ChangeToCancelledStatus;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected delivery status: " + delivery.Status);
            }
        }

        /// <summary>
        /// True only when at least one non-deleted item exists and every such item is
        /// PrintedNotCooking or CookingCompleted. For example, items CookingCompleted and
        /// PrintedNotCooking plus a deleted CookingStarted item give true.
        /// </summary>
        private static bool CheckDeliveryStatusIsCookingCompleted(IDeliveryOrder delivery)
        {
            var products = delivery.Items
                .Where(product => !product.Deleted)
                .ToList();

            // This guard is needed because All on an empty list returns true, which would mark an
            // order with no live items as cooking completed instead of leaving it New.
            if (products.Any())
            {
                return products.All(product => product.Status.In(OrderItemStatus.PrintedNotCooking, OrderItemStatus.CookingCompleted));
            }

            return false;
        }

        /// <summary>
        /// True when any non-deleted item is CookingStarted; an order with no live items gives
        /// false and falls through to ChangeToNewStatus.
        /// </summary>
        private static bool CheckDeliveryStatusIsCookingStarted(IDeliveryOrder delivery)
        {
            return delivery.Items
                .Where(product => !product.Deleted)
                .ToList().Any(product => product.Status.In(OrderItemStatus.CookingStarted));
        }
    }
}
