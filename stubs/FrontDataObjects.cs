// Stand-in for the front program's own data objects: plain classes that implement the plug-in API's
// data interfaces, so the stand-in host, the example and the tests can make deliveries.
using System;
using System.Collections.Generic;
using System.Globalization;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;

namespace Brarovo.Front.Host
{
    public class DeliveryOrder : IDeliveryOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid DeliveryId { get; set; } = Guid.NewGuid();
        public Guid? SourceId { get; set; }
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public DeliveryStatus DeliveryStatus { get; set; }
        public IOrderType OrderType { get; set; } = new OrderType();
        public decimal FullSum { get; set; }
        public decimal ResultSum { get; set; }
        public decimal ProcessedPaymentsSum { get; set; }
        public IReadOnlyList<IOrderItem> Items { get; set; } = new IOrderItem[0];
        public IReadOnlyList<IPaymentItem> Payments { get; set; } = new IPaymentItem[0];
        public IClient Client { get; set; }
        public IUser Courier { get; set; }
        public IUser DeliveryOperator { get; set; }
        public IAddress Address { get; set; }
        public IMarketingSource MarketingSource { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Comment { get; set; }
        public DateTime OpenTime { get; set; } = DateTime.Now;
        public DateTime CreateTime { get; set; } = DateTime.Now;
        public DateTime? ExpectedDeliverTime { get; set; }
        public DateTime? ConfirmTime { get; set; }
        public DateTime? BillTime { get; set; }
        public DateTime? PrintTime { get; set; }
        public DateTime? SendTime { get; set; }
        public DateTime? ActualDeliverTime { get; set; }
        public DateTime? DeliveryCloseTime { get; set; }
        public DateTime? PredictedCookingCompleteTime { get; set; }
        public DateTime? PredictedDeliveryTime { get; set; }
        public int Duration { get; set; }
        public string OriginName { get; set; }
        public string CafeAddress { get; set; }
        public bool HasProblem { get; set; }
        public string ProblemComment { get; set; }
        public bool SplitBetweenPersons { get; set; }
        public int? EstimatedGuestsCount { get; set; }
        public int? IndexInCourierRoute { get; set; }
    }

    public class OrderType : IOrderType
    {
        public OrderServiceTypes OrderServiceType { get; set; }
    }

    public class Client : IClient
    {
        public string Name { get; set; }
        public string Surname { get; set; }
        public string Nick { get; set; }
        public string Comment { get; set; }
        public string CardNumber { get; set; }
        public bool InBlacklist { get; set; }
        public string BlacklistReason { get; set; }
        public bool ReceivesOrderStatusNotifications { get; set; } = true;
        public IReadOnlyList<IAddress> Addresses { get; set; } = new IAddress[0];
        public IReadOnlyList<IPhone> Phones { get; set; } = new IPhone[0];
        public IReadOnlyList<IEmail> Emails { get; set; } = new IEmail[0];
    }

    public class Address : IAddress
    {
        public IRegion Region { get; set; }
        public IStreet Street { get; set; }
        public string House { get; set; }
        public string Building { get; set; }
        public string Flat { get; set; }
        public string Entrance { get; set; }
        public string Floor { get; set; }
        public string Doorphone { get; set; }
        public string AdditionalInfo { get; set; }
    }

    /// <summary>A region, city, marketing source or product category: each is only a name here.</summary>
    public class Named : IRegion, ICity, IMarketingSource, IProductCategory
    {
        public string Name { get; set; }
    }

    public class Street : IStreet
    {
        public string Name { get; set; }
        public ICity City { get; set; }
    }

    public class Contact : IPhone, IEmail
    {
        public string Value { get; set; }
    }

    public class User : IUser
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string CellPhone { get; set; }
    }

    public class Product : IProduct
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string FullName { get; set; }
        public string Description { get; set; }
        public string ForeignName { get; set; }
        public string DescriptionForeign { get; set; }
        public string KitchenName { get; set; }
        public decimal FoodValueFat { get; set; }
        public decimal FoodValueProtein { get; set; }
        public decimal FoodValueCarbohydrate { get; set; }
        public decimal FoodValueCaloricity { get; set; }
        public decimal Price { get; set; }
        public string Number { get; set; }
        public IProductCategory Category { get; set; }
    }

    public abstract class CookingItem : IOrderCookingItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public bool Deleted { get; set; }
        public OrderItemStatus Status { get; set; }
        public decimal Amount { get; set; } = 1;
        public TimeSpan? CookingTime { get; set; }
        public IOrderItemComment Comment { get; set; }
    }

    public class ProductItem : CookingItem, IOrderProductItem
    {
        public IProduct Product { get; set; }
        public decimal Price { get; set; }
        public decimal Cost { get; set; }
        public decimal ResultSum { get; set; }
        public IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; set; } = new IOrderModifierItem[0];
    }

    public class CompoundItem : CookingItem, IOrderCompoundItem
    {
        public IOrderCompoundItemComponent PrimaryComponent { get; set; }
        public IOrderCompoundItemComponent SecondaryComponent { get; set; }
        public IReadOnlyList<IOrderModifierItem> CommonModifiers { get; set; } = new IOrderModifierItem[0];
    }

    public class Component : IOrderCompoundItemComponent
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public IProduct Product { get; set; }
        public decimal Price { get; set; }
        public decimal Cost { get; set; }
        public IReadOnlyList<IOrderModifierItem> Modifiers { get; set; } = new IOrderModifierItem[0];
    }

    public class ItemComment : IOrderItemComment
    {
        public string Comment { get; set; }
    }

    public class ModifierItem : IOrderModifierItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public IProduct Product { get; set; }
        public decimal Amount { get; set; } = 1;
        public bool AmountIndependentOfParentAmount { get; set; }
        public decimal Price { get; set; }
        public decimal Cost { get; set; }
        public decimal ResultSum { get; set; }
        public bool Deleted { get; set; }
    }

    public class PaymentItem : IPaymentItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public decimal Sum { get; set; }
        public IPaymentType Type { get; set; }
        public PaymentStatus Status { get; set; }
        public bool IsPreliminary { get; set; }
        public bool IsExternal { get; set; }
        public bool IsProcessedExternally { get; set; }
        public bool IsPrepay { get; set; }
    }

    public class PaymentType : IPaymentType
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public PaymentTypeKind Kind { get; set; }
    }

    public class DeliverySettings : IDeliverySettings
    {
        public DeliverySmsNotificationTemplates SmsNotificationTemplates { get; set; } = new DeliverySmsNotificationTemplates();
    }

    public class Restaurant : IRestaurant, ICurrencySettings
    {
        public ICurrencySettings Currency => this;
        public NumberFormatInfo FormatInfo { get; set; }
        public decimal MinimumDenomination { get; set; }
    }
}
