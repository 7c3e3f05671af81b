/*
 * Top of the object tree that delivery texts are rendered from. It links the order, customer,
 * courier, operator and address models with the delivery's own status, contacts and times, all
 * fixed by the constructor. The example's templates read Number, Customer, Order, Address, Courier
 * and ExpectedDeliverTime from it.
 */
using System;

namespace Brarovo.Front.Api.DeliverySms.TemplateModel
{
    /// <summary>
    /// A delivery as its texts see it; ids, numbers and times are this part's, the order covers every part.
    /// </summary>
    public sealed class Delivery
    {
        /// <summary>
        /// Same members in the same order as the front's Brd.DeliveryStatus, so the underlying
        /// numbers match. There is no cooking value; cooking progress shows only in the items'
        /// OrderItem.Status.
        /// </summary>
        public enum DeliveryStatus
        {
            Unconfirmed,
            New,
            Waiting,
            OnWay,
            Delivered,
            Closed,
            Cancelled,
        }

        /// <summary>
        /// Thirty positional arguments, with runs of strings and of DateTime? values. A swapped
        /// pair of the same type compiles and puts a value under the wrong name, so match the
        /// parameter names when calling.
        /// </summary>
        public Delivery(Guid id, OrderInfo order, Customer customer, int number, User courier, User deliveryOperator, DeliveryStatus status, string phone, string email, string comment, Address address, DateTime createTime, DateTime? expectedDeliverTime, DateTime? confirmTime, DateTime? billTime, DateTime? printTime, DateTime? sendTime, DateTime? actualDeliverTime, DateTime? closeTime, DateTime? predictedCookingCompleteTime, DateTime? predictedDeliveryTime, int duration, string originName, string cafeAddress, bool hasProblem, string problemComment, bool splitBetweenPersons, int? estimatedGuestsCount, string marketingSource, int? indexInCourierRoute)
        {
            Id = id;
            Order = order;
            Customer = customer;
            Number = number;
            Courier = courier;
            DeliveryOperator = deliveryOperator;
            Status = status;
            Phone = phone;
            Email = email;
            Comment = comment;
            Address = address;
            CreateTime = createTime;
            ExpectedDeliverTime = expectedDeliverTime;
            ConfirmTime = confirmTime;
            BillTime = billTime;
            PrintTime = printTime;
            SendTime = sendTime;
            ActualDeliverTime = actualDeliverTime;
            CloseTime = closeTime;
            PredictedCookingCompleteTime = predictedCookingCompleteTime;
            PredictedDeliveryTime = predictedDeliveryTime;
            Duration = duration;
            OriginName = originName;
            CafeAddress = cafeAddress;
            HasProblem = hasProblem;
            ProblemComment = problemComment;
            SplitBetweenPersons = splitBetweenPersons;
            EstimatedGuestsCount = estimatedGuestsCount;
            MarketingSource = marketingSource;
            IndexInCourierRoute = indexInCourierRoute;
        }

        public Guid Id { get; }
        public OrderInfo Order { get; }
        public Customer Customer { get; }
        /// <summary>
        /// The number that the example's texts print after "#".
        /// </summary>
        public int Number { get; }
        public User Courier { get; }
        public User DeliveryOperator { get; }
        public DeliveryStatus Status { get; }
        public string Phone { get; }
        public string Email { get; }
        public string Comment { get; }
        public Address Address { get; }
        public DateTime CreateTime { get; }
        /// <summary>
        /// Null until set. Calling .Value on a null time throws, and the example's on-way template
        /// does call it.
        /// </summary>
        public DateTime? ExpectedDeliverTime { get; }
        public DateTime? ConfirmTime { get; }
        public DateTime? BillTime { get; }
        public DateTime? PrintTime { get; }
        public DateTime? SendTime { get; }
        public DateTime? ActualDeliverTime { get; }
        /// <summary>
        /// Named CloseTime here, where the front's IDeliveryOrder calls it DeliveryCloseTime.
        /// </summary>
        public DateTime? CloseTime { get; }
        public DateTime? PredictedCookingCompleteTime { get; }
        public DateTime? PredictedDeliveryTime { get; }
        public int Duration { get; }
        public string OriginName { get; }
        public string CafeAddress { get; }
        public bool HasProblem { get; }
        public string ProblemComment { get; }
        public bool SplitBetweenPersons { get; }
        public int? EstimatedGuestsCount { get; }
        /// <summary>
        /// A plain string, where the front's IDeliveryOrder holds an IMarketingSource object with a
        /// Name.
        /// </summary>
        public string MarketingSource { get; }
        public int? IndexInCourierRoute { get; }
    }
}
