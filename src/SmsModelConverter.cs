/*
 * Builds the template model for delivery SMS messages from front API delivery data.
 * ConvertDelivery is the single entry point: it checks its inputs, then calls converters for the
 * order, client, staff, status and address, most of which reject null and copy fields into the
 * template types. Order totals, items and payments are gathered across every split delivery passed
 * in, while identity, times and numbers come from the one delivery being described. Enum statuses
 * are mapped case by case and any unlisted value throws, so a status added upstream fails
 * conversion until a case is added here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Framework.Common;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.DeliverySms.Extensions;
using Brarovo.Front.Api.DeliverySms.TemplateModel;

namespace Brarovo.Front.Api.DeliverySms
{
    internal static class SmsModelConverter
    {
        /// <summary>
        /// Throws on null arguments and when splitDeliveries does not hold delivery, so the
        /// aggregated order always covers this delivery too. Optional references (client, courier,
        /// operator, address, marketing source) become null in the model rather than throwing.
        /// </summary>
        public static Delivery ConvertDelivery(IDeliveryOrder delivery, IReadOnlyCollection<IDeliveryOrder> splitDeliveries)
        {
            if (delivery == null)
                throw new ArgumentNullException(nameof(delivery));

            if (splitDeliveries == null)
                throw new ArgumentNullException(nameof(splitDeliveries));

            if (!splitDeliveries.Contains(delivery))
                throw new InvalidOperationException($"{nameof(splitDeliveries)} must contains {nameof(delivery)}");

            var orderInfo = ConvertOrder(delivery, splitDeliveries);
            var client = delivery.Client != null ? ConvertCustomer(delivery.Client) : null;
            var courier = delivery.Courier != null ? ConvertUser(delivery.Courier) : null;
            var deliveryOperator = delivery.DeliveryOperator != null ? ConvertUser(delivery.DeliveryOperator) : null;
            var deliveryStatus = ConvertDeliveryStatus(delivery.DeliveryStatus);
            var address = delivery.Address != null ? ConvertAddress(delivery.Address) : null;
            var marketingSourceName = delivery.MarketingSource?.Name;
            
            return new Delivery(
                delivery.Id,
                orderInfo,
                client,
                delivery.Number,
                courier,
                deliveryOperator,
                deliveryStatus,
                delivery.Phone,
                delivery.Email,
                delivery.Comment,
                address,
                delivery.CreateTime,
                delivery.ExpectedDeliverTime,
                delivery.ConfirmTime,
                delivery.BillTime,
                delivery.PrintTime,
                delivery.SendTime,
                delivery.ActualDeliverTime,
                delivery.DeliveryCloseTime,
                delivery.PredictedCookingCompleteTime,
                delivery.PredictedDeliveryTime,
                delivery.Duration,
                delivery.OriginName,
                delivery.CafeAddress,
                delivery.HasProblem,
                delivery.ProblemComment,
                delivery.SplitBetweenPersons,
                delivery.EstimatedGuestsCount,
                marketingSourceName,
                delivery.IndexInCourierRoute
                );
        }

        /// <summary>
        /// Maps member by member; the default branch throws ArgumentOutOfRangeException for any
        /// value not listed, including a number cast outside the enum.
        /// </summary>
        private static Delivery.DeliveryStatus ConvertDeliveryStatus(Brarovo.Front.Api.Data.Brd.DeliveryStatus status)
        {
            switch (status)
            {
                case Brarovo.Front.Api.Data.Brd.DeliveryStatus.Unconfirmed:
                    return Delivery.DeliveryStatus.Unconfirmed;
                case Brarovo.Front.Api.Data.Brd.DeliveryStatus.New:
                    return Delivery.DeliveryStatus.New;
                case Brarovo.Front.Api.Data.Brd.DeliveryStatus.Waiting:
                    return Delivery.DeliveryStatus.Waiting;
                case Brarovo.Front.Api.Data.Brd.DeliveryStatus.OnWay:
                    return Delivery.DeliveryStatus.OnWay;
                case Brarovo.Front.Api.Data.Brd.DeliveryStatus.Delivered:
                    return Delivery.DeliveryStatus.Delivered;
                case Brarovo.Front.Api.Data.Brd.DeliveryStatus.Closed:
                    return Delivery.DeliveryStatus.Closed;
                case Brarovo.Front.Api.Data.Brd.DeliveryStatus.Cancelled:
                    return Delivery.DeliveryStatus.Cancelled;
                default:
                    throw new ArgumentOutOfRangeException($"Unknown delivery status: {status}");
            }
        }

        /// <summary>
        /// Items, payments, full sum and result sum come from all of splitOrders, while Id, status,
        /// times, number and processed payments sum come only from order.
        /// </summary>
        private static OrderInfo ConvertOrder(IDeliveryOrder order, IReadOnlyCollection<IDeliveryOrder> splitOrders)
        {
            if (order == null)
                throw new ArgumentNullException(nameof(order));

            if (splitOrders == null)
                throw new ArgumentNullException(nameof(splitOrders));

            var orderStatus = ConvertOrderStatus(order.Status);

            // Each item is cast to IOrderCookingItem, so an item of another type throws
            // InvalidCastException here. A compound item may expand into two entries, so the list
            // can be longer than the source item count, and ToList runs the lazy compound iterator
            // now.
            var orderItems = (from orderCookingItem in splitOrders.SelectMany(o => o.Items).Cast<IOrderCookingItem>()
                              from orderItem in ConvertOrderItem(orderCookingItem)
                              select orderItem).ToList();

            var paymentItems = splitOrders
                .SelectMany(o => o.Payments)
                .Select(ConvertPaymentItem)
                .ToList();

            var fullSum = splitOrders.Sum(o => o.FullSum);

            // Change is the overpayment, floored at zero: payments totalling 1000 against a full
            // sum of 850 give 150, while 800 gives 0. Every payment item counts toward this total
            // whatever its status.
            var changeSum = Math.Max(paymentItems.Sum(p => p.Sum) - fullSum, 0);

            var resultSum = splitOrders.Sum(o => o.ResultSum);
            
            return new OrderInfo(
                order.Id,
                fullSum,
                resultSum,
                changeSum,
                orderStatus,
                order.OpenTime,
                order.BillTime,
                order.DeliveryCloseTime,
                order.Number,
                order.ProcessedPaymentsSum,
                orderItems,
                paymentItems);
        }

        private static OrderInfo.OrderStatus ConvertOrderStatus(Brarovo.Front.Api.Data.Orders.OrderStatus status)
        {
            switch (status)
            {
                case Brarovo.Front.Api.Data.Orders.OrderStatus.New:
                    return OrderInfo.OrderStatus.New;
                case Brarovo.Front.Api.Data.Orders.OrderStatus.Bill:
                    return OrderInfo.OrderStatus.Bill;
                case Brarovo.Front.Api.Data.Orders.OrderStatus.Closed:
                    return OrderInfo.OrderStatus.Closed;
                case Brarovo.Front.Api.Data.Orders.OrderStatus.Deleted:
                    return OrderInfo.OrderStatus.Deleted;
                default:
                    throw new ArgumentOutOfRangeException($"Unknown order status: {status}");
            }
        }

        /// <summary>
        /// Product items give one entry and compound items one or two; any other cooking item type
        /// throws ArgumentException. The null check runs at call time because this method is not an
        /// iterator, unlike ConvertOrderItemCompound.
        /// </summary>
        private static IEnumerable<OrderItem> ConvertOrderItem(IOrderCookingItem item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            var status = ConvertOrderItemStatus(item.Status);
            var comment = item.Comment?.Comment;
            if (item is IOrderProductItem productItem)
                return ConvertOrderItemProduct(productItem, status, comment).AsSequence();
            if (item is IOrderCompoundItem compoundItem)
                return ConvertOrderItemCompound(compoundItem, status, comment);

            throw new ArgumentException($"Unexpected item {item.Id} of type {item.GetType()}.");
        }

        private static OrderItem ConvertOrderItemProduct(IOrderProductItem productItem, OrderItem.OrderItemStatus itemStatus, string itemComment)
        {
            if (productItem == null)
                throw new ArgumentNullException(nameof(productItem));
            var product = ConvertProduct(productItem.Product);
            var modifiers = productItem.AssignedModifiers.Select(m => ConvertOrderItemModifier(m)).ToList();
            return new OrderItem(
                productItem.Id,
                product,
                productItem.Amount,
                productItem.Price,
                productItem.Cost,
                productItem.ResultSum,
                productItem.CookingTime,
                itemStatus,
                productItem.Deleted,
                itemComment,
                modifiers);
        }

        /// <summary>
        /// Iterator: its body, including modifier conversion, runs only when the result is
        /// enumerated, which ConvertOrder does through ToList. The primary component is always
        /// yielded; the secondary only when present.
        /// </summary>
        private static IEnumerable<OrderItem> ConvertOrderItemCompound(IOrderCompoundItem compoundItem, OrderItem.OrderItemStatus itemStatus, string itemComment)
        {
            var itemAmount = compoundItem.Amount;
            var primaryComponent = compoundItem.PrimaryComponent;
            var secondaryComponent = compoundItem.SecondaryComponent;

            // With two components each gets half the amount: an item amount of 3 gives 1.5 per
            // component. With no secondary the primary takes the whole amount.
            var componentsAmount = secondaryComponent != null ? compoundItem.Amount / 2 : compoundItem.Amount;

            // Common modifiers are scaled by the whole item amount and attached to the primary
            // entry only, so the secondary entry does not repeat them.
            var commonModifiers = compoundItem.CommonModifiers.Select(m => ConvertOrderItemModifier(m, itemAmount));

            var primaryModifiers = primaryComponent.Modifiers.Select(m => ConvertOrderItemModifier(m, componentsAmount));
            
            // ToList evaluates the lazy selects once, before the entry is yielded.
            var modifiers = commonModifiers.Concat(primaryModifiers).ToList();
            var product = ConvertProduct(primaryComponent.Product);
            yield return new OrderItem(
                primaryComponent.Id,
                product,
                componentsAmount,
                primaryComponent.Price,
                primaryComponent.Cost,
                primaryComponent.Cost,
                compoundItem.CookingTime,
                itemStatus,
                compoundItem.Deleted,
                itemComment,
                modifiers);

            if (secondaryComponent != null)
            {
                product = ConvertProduct(secondaryComponent.Product);
                // Secondary modifiers, like the primary ones, are scaled against the component's share.
                var secondaryModifiers = secondaryComponent.Modifiers.Select(m => ConvertOrderItemModifier(m, componentsAmount)).ToList();
                yield return new OrderItem(
                    secondaryComponent.Id,
                    product,
                    componentsAmount,
                    secondaryComponent.Price,
                    secondaryComponent.Cost,
                    secondaryComponent.Cost,
                    compoundItem.CookingTime,
                    itemStatus,
                    compoundItem.Deleted,
                    itemComment,
                    secondaryModifiers);
            }
        }

        /// <summary>
        /// A modifier whose amount depends on its parent is stored per parent unit: amount 4 on a
        /// parent amount of 2 gives 2. Math.Round on decimal rounds half to even, so 5 over 2 (2.5)
        /// gives 2 and 3 over 2 (1.5) gives 2. Product items pass the default parent amount 1,
        /// which only rounds to a whole number, and a parent amount of 0 throws
        /// DivideByZeroException.
        /// </summary>
        private static OrderItemModifier ConvertOrderItemModifier(IOrderModifierItem item, decimal parentAmount = 1)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            var amount = item.AmountIndependentOfParentAmount ? item.Amount : Math.Round(item.Amount / parentAmount);
            
            return new OrderItemModifier(
                item.Id,
                item.Product.Name,
                amount,
                item.Price,
                item.Cost,
                item.ResultSum,
                item.Deleted);
        }

        /// <summary>
        /// Same one-to-one mapping as the other status converters; unlisted values throw.
        /// </summary>
        private static OrderItem.OrderItemStatus ConvertOrderItemStatus(Brarovo.Front.Api.Data.Orders.OrderItemStatus status)
        {
            switch (status)
            {
                case Brarovo.Front.Api.Data.Orders.OrderItemStatus.Added:
                    return OrderItem.OrderItemStatus.Added;
                case Brarovo.Front.Api.Data.Orders.OrderItemStatus.CookingCompleted:
                    return OrderItem.OrderItemStatus.CookingCompleted;
                case Brarovo.Front.Api.Data.Orders.OrderItemStatus.CookingStarted:
                    return OrderItem.OrderItemStatus.CookingStarted;
                case Brarovo.Front.Api.Data.Orders.OrderItemStatus.PrintedNotCooking:
                    return OrderItem.OrderItemStatus.PrintedNotCooking;
                case Brarovo.Front.Api.Data.Orders.OrderItemStatus.Served:
                    return OrderItem.OrderItemStatus.Served;
                default:
                    throw new ArgumentOutOfRangeException($"Unknown order item status: {status}");
            }
        }

        /// <summary>
        /// The product must be non-null, so an item without a product throws ArgumentNullException;
        /// a missing category just becomes null.
        /// </summary>
        private static Product ConvertProduct(IProduct product)
        {
            if (product == null)
                throw new ArgumentNullException(nameof(product));

            var category = product.Category?.Name;
            return new Product(
                product.Id,
                product.Name,
                product.FullName,
                product.Description,
                product.ForeignName,
                product.DescriptionForeign,
                product.KitchenName,
                product.FoodValueFat,
                product.FoodValueProtein,
                product.FoodValueCarbohydrate,
                product.FoodValueCaloricity,
                product.Price,
                product.Number,
                category);
        }

        /// <summary>
        /// Status and type are converted first; a null payment type throws through
        /// ConvertPaymentType.
        /// </summary>
        private static PaymentItem ConvertPaymentItem(IPaymentItem paymentItem)
        {
            if (paymentItem == null)
                throw new ArgumentNullException(nameof(paymentItem));

            var status = ConvertPaymentStatus(paymentItem.Status);
            var type = ConvertPaymentType(paymentItem.Type);

            return new PaymentItem(paymentItem.Id, paymentItem.Sum, type, status, paymentItem.IsPreliminary, paymentItem.IsExternal, paymentItem.IsProcessedExternally, paymentItem.IsPrepay);
        }

        private static PaymentType ConvertPaymentType(IPaymentType paymentType)
        {
            if (paymentType == null)
                throw new ArgumentNullException(nameof(paymentType));

            // Only the Cash kind sets isCash; every other kind maps to false.
            var isCash = paymentType.Kind == PaymentTypeKind.Cash;
            return new PaymentType(paymentType.Id, paymentType.Name, isCash);
        }

        private static PaymentItem.PaymentStatus ConvertPaymentStatus(Brarovo.Front.Api.Data.Orders.PaymentStatus status)
        {
            switch (status)
            {
                case Brarovo.Front.Api.Data.Orders.PaymentStatus.New:
                    return PaymentItem.PaymentStatus.New;
                case Brarovo.Front.Api.Data.Orders.PaymentStatus.Processed:
                    return PaymentItem.PaymentStatus.Processed;
                case Brarovo.Front.Api.Data.Orders.PaymentStatus.Storned:
                    return PaymentItem.PaymentStatus.Storned;
                case Brarovo.Front.Api.Data.Orders.PaymentStatus.Cancelled:
                    return PaymentItem.PaymentStatus.Cancelled;
                default:
                    throw new ArgumentOutOfRangeException($"Unknown payment status: {status}");
            }
        }

        private static User ConvertUser(IUser user)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));

            return new User(user.Id, user.Name, user.CellPhone);
        }

        /// <summary>
        /// Addresses, phones and emails are copied into new lists. Those collections must be
        /// non-null, as must each phone and email, since ConvertPhone and ConvertEmail read Value
        /// without a check.
        /// </summary>
        private static Customer ConvertCustomer(IClient customer)
        {
            if (customer == null)
                throw new ArgumentNullException(nameof(customer));

            var addresses = customer.Addresses.Select(ConvertAddress).ToList();
            
            var phones = customer.Phones.Select(ConvertPhone).ToList();

            var emails = customer.Emails.Select(ConvertEmail).ToList();

            return new Customer(customer.Name, customer.Surname, customer.Nick, customer.Comment, customer.CardNumber, customer.InBlacklist, customer.BlacklistReason, addresses, phones, emails);
        }

        private static Phone ConvertPhone(IPhone phone)
        {
            return new Phone(phone.Value);
        }
        
        private static Email ConvertEmail(IEmail email)
        {
            return new Email(email.Value);
        }

        /// <summary>
        /// The address itself must be non-null. The reduced text comes from the ReducedStringView
        /// extension, region and street names are optional, and city is read through the street, so
        /// an address without a street has no city.
        /// </summary>
        private static Address ConvertAddress(IAddress address)
        {
            var reduced = address.ReducedStringView();
            var region = address.Region?.Name;
            var street = address.Street?.Name;
            var city = address.Street?.City.Name;
            return new Address(reduced, region, street, city, address.House, address.Building, address.Flat, address.Entrance, address.Floor, address.Doorphone, address.AdditionalInfo);
        }
    }
}
