// Stand-in for the front program's plug-in API: the data it hands to plug-ins, as far as the plug-in
// reads it. Plain classes that implement these are in FrontDataObjects.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;

namespace Brarovo.Front.Api.Data.Brd
{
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

    public interface IDeliveryOrder
    {
        Guid Id { get; }
        Guid DeliveryId { get; }
        /// <summary>The DeliveryId of the delivery this part was split from; null for an order never split.</summary>
        Guid? SourceId { get; }
        int Number { get; }
        OrderStatus Status { get; }
        DeliveryStatus DeliveryStatus { get; }
        IOrderType OrderType { get; }
        decimal FullSum { get; }
        decimal ResultSum { get; }
        decimal ProcessedPaymentsSum { get; }
        IReadOnlyList<IOrderItem> Items { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        IClient Client { get; }
        IUser Courier { get; }
        IUser DeliveryOperator { get; }
        IAddress Address { get; }
        IMarketingSource MarketingSource { get; }
        string Phone { get; }
        string Email { get; }
        string Comment { get; }
        DateTime OpenTime { get; }
        DateTime CreateTime { get; }
        DateTime? ExpectedDeliverTime { get; }
        DateTime? ConfirmTime { get; }
        DateTime? BillTime { get; }
        DateTime? PrintTime { get; }
        DateTime? SendTime { get; }
        DateTime? ActualDeliverTime { get; }
        DateTime? DeliveryCloseTime { get; }
        DateTime? PredictedCookingCompleteTime { get; }
        DateTime? PredictedDeliveryTime { get; }
        int Duration { get; }
        string OriginName { get; }
        string CafeAddress { get; }
        bool HasProblem { get; }
        string ProblemComment { get; }
        bool SplitBetweenPersons { get; }
        int? EstimatedGuestsCount { get; }
        int? IndexInCourierRoute { get; }
    }

    public interface IClient
    {
        string Name { get; }
        string Surname { get; }
        string Nick { get; }
        string Comment { get; }
        string CardNumber { get; }
        bool InBlacklist { get; }
        string BlacklistReason { get; }
        bool ReceivesOrderStatusNotifications { get; }
        IReadOnlyList<IAddress> Addresses { get; }
        IReadOnlyList<IPhone> Phones { get; }
        IReadOnlyList<IEmail> Emails { get; }
    }

    public interface IAddress
    {
        IRegion Region { get; }
        IStreet Street { get; }
        string House { get; }
        string Building { get; }
        string Flat { get; }
        string Entrance { get; }
        string Floor { get; }
        string Doorphone { get; }
        string AdditionalInfo { get; }
    }

    public interface IRegion
    {
        string Name { get; }
    }

    public interface IStreet
    {
        string Name { get; }
        ICity City { get; }
    }

    public interface ICity
    {
        string Name { get; }
    }

    public interface IPhone
    {
        string Value { get; }
    }

    public interface IEmail
    {
        string Value { get; }
    }

    public interface IMarketingSource
    {
        string Name { get; }
    }

    /// <summary>The Razor text of each delivery text; null or empty where that text is off.</summary>
    public sealed class DeliverySmsNotificationTemplates
    {
        public string SumChange { get; set; }
        public string ChangeToUnconfirmedStatus { get; set; }
        public string ChangeToNewStatus { get; set; }
        public string ChangeToCookingStartedStatus { get; set; }
        public string ChangeToCookingCompletedStatus { get; set; }
        public string ChangeToWaitingStatus { get; set; }
        public string ChangeToOnWayStatus { get; set; }
        public string ChangeToDeliveredStatus { get; set; }
        public string ChangeToClosedStatus { get; set; }
        public string ChangeToCancelledStatus { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted,
    }

    public enum OrderItemStatus
    {
        Added,
        PrintedNotCooking,
        CookingStarted,
        CookingCompleted,
        Served,
    }

    public enum PaymentStatus
    {
        New,
        Processed,
        Storned,
        Cancelled,
    }

    public enum OrderServiceTypes
    {
        DELIVERY_BY_COURIER,
        SELF_SERVICE,
    }

    public interface IOrderType
    {
        OrderServiceTypes OrderServiceType { get; }
    }

    public interface IOrderItem
    {
        Guid Id { get; }
        bool Deleted { get; }
        OrderItemStatus Status { get; }
    }

    public interface IOrderCookingItem : IOrderItem
    {
        decimal Amount { get; }
        TimeSpan? CookingTime { get; }
        IOrderItemComment Comment { get; }
    }

    public interface IOrderItemComment
    {
        string Comment { get; }
    }

    public interface IOrderProductItem : IOrderCookingItem
    {
        IProduct Product { get; }
        decimal Price { get; }
        decimal Cost { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderCompoundItem : IOrderCookingItem
    {
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        Guid Id { get; }
        IProduct Product { get; }
        decimal Price { get; }
        decimal Cost { get; }
        IReadOnlyList<IOrderModifierItem> Modifiers { get; }
    }

    public interface IOrderModifierItem
    {
        Guid Id { get; }
        IProduct Product { get; }
        decimal Amount { get; }
        bool AmountIndependentOfParentAmount { get; }
        decimal Price { get; }
        decimal Cost { get; }
        decimal ResultSum { get; }
        bool Deleted { get; }
    }

    public interface IPaymentItem
    {
        Guid Id { get; }
        decimal Sum { get; }
        IPaymentType Type { get; }
        PaymentStatus Status { get; }
        bool IsPreliminary { get; }
        bool IsExternal { get; }
        bool IsProcessedExternally { get; }
        bool IsPrepay { get; }
    }
}

namespace Brarovo.Front.Api.Data.Organization
{
    public interface IDeliverySettings
    {
        Brd.DeliverySmsNotificationTemplates SmsNotificationTemplates { get; }
    }

    public interface IRestaurant
    {
        ICurrencySettings Currency { get; }
    }

    public interface ICurrencySettings
    {
        NumberFormatInfo FormatInfo { get; }
        decimal MinimumDenomination { get; }
    }
}

namespace Brarovo.Front.Api.Data.Assortment
{
    public interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
        string FullName { get; }
        string Description { get; }
        string ForeignName { get; }
        string DescriptionForeign { get; }
        string KitchenName { get; }
        decimal FoodValueFat { get; }
        decimal FoodValueProtein { get; }
        decimal FoodValueCarbohydrate { get; }
        decimal FoodValueCaloricity { get; }
        decimal Price { get; }
        string Number { get; }
        IProductCategory Category { get; }
    }

    public interface IProductCategory
    {
        string Name { get; }
    }
}

namespace Brarovo.Front.Api.Data.Payments
{
    public enum PaymentTypeKind
    {
        Cash,
        Card,
    }

    public interface IPaymentType
    {
        Guid Id { get; }
        string Name { get; }
        PaymentTypeKind Kind { get; }
    }
}

namespace Brarovo.Front.Api.Data.Security
{
    public interface IUser
    {
        Guid Id { get; }
        string Name { get; }
        string CellPhone { get; }
    }
}
