/*
 * Maps the NotificationStatus table, with one row per delivery keyed by DeliveryId. Each row holds
 * the last recorded SMS event and the order sums at that time, which the plug-in uses for the next
 * status and sum comparisons.
 */
using System;
using System.Data.Linq.Mapping;
using Brarovo.Front.Api.Data.Brd;

namespace Brarovo.Front.Api.DeliverySms
{
    [Table(Name = "NotificationStatus")]
    public sealed class NotificationStatus
    {
        [Column(IsPrimaryKey = true)]
        public Guid DeliveryId { get; set; }

        [Column(CanBeNull = false)]
        public decimal OrderTotalSum { get; set; }

        [Column(CanBeNull = false)]
        public decimal OrderResultSum { get; set; }

        /// <summary>
        /// Compared by enum order with the current event, so reordering the enum changes which SMS
        /// are sent.
        /// </summary>
        [Column(CanBeNull = false)]
        public DeliverySmsSendingEventType DeliverySmsSendingEvent { get; set; }

        [Column(CanBeNull = false)]
        public DateTime ModificationTime { get; set; }
    }
}
