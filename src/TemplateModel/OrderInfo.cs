/*
 * The order under a delivery, as templates see it: sums, status, times, and the item and payment
 * lists, read-only once built. The example's templates count Items, join their product names and
 * format ResultSum.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.DeliverySms.TemplateModel
{
    /// <summary>
    /// The order of a delivery, with the sums, items and payments of every split part.
    /// </summary>
    public sealed class OrderInfo
    {
        /// <summary>
        /// Same members and order as the front's Orders.OrderStatus, so the underlying numbers
        /// match.
        /// </summary>
        public enum OrderStatus
        {
            New,
            Bill,
            Closed,
            Deleted,
        }

        /// <summary>
        /// Twelve positional arguments, including four decimals and three time values, so a swap of
        /// the same type compiles unnoticed.
        /// </summary>
        public OrderInfo(Guid id, decimal fullSum, decimal resultSum, decimal changeSum, OrderStatus status, DateTime openTime, DateTime? billTime, DateTime? deliveryCloseTime, int number, decimal processedPaymentsSum, IReadOnlyList<OrderItem> items, IReadOnlyList<PaymentItem> payments)
        {
            Id = id;
            FullSum = fullSum;
            // Can differ from FullSum. In the example it drops from 19.5 to 17.55 while FullSum
            // stays at 19.5.
            ResultSum = resultSum;
            ChangeSum = changeSum;
            Status = status;
            OpenTime = openTime;
            BillTime = billTime;
            DeliveryCloseTime = deliveryCloseTime;
            Number = number;
            ProcessedPaymentsSum = processedPaymentsSum;
            Items = items;
            Payments = payments;
        }

        public Guid Id { get; }
        public decimal FullSum { get; }
        public decimal ResultSum { get; }
        public decimal ChangeSum { get; }
        public OrderStatus Status { get; }
        public DateTime OpenTime { get; }
        public DateTime? BillTime { get; }
        public DateTime? DeliveryCloseTime { get; }
        public int Number { get; }
        public decimal ProcessedPaymentsSum { get; }
        public IReadOnlyList<OrderItem> Items { get; }
        public IReadOnlyList<PaymentItem> Payments { get; }
    }
}
