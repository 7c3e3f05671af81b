// Does the front program's part: makes the stand-in front with a few templates, creates the
// plug-in as the front does, moves one delivery through its statuses, changes its sum and prints
// the texts the plug-in sent.
using System;
using System.Globalization;
using System.IO;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.DeliverySms;
using Brarovo.Front.Host;

internal static class Program
{
    /// <summary>
    /// The host comes first, then the plug-in, then the changes. The texts are printed only after
    /// the plug-in is disposed.
    /// </summary>
    private static void Main()
    {
        // A new GUID in the folder name gives every run its own empty data folder, so nothing
        // saved by an earlier run is found.
        var dataDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "delivery-sms-" + Guid.NewGuid())).FullName;
        // The templates left unset here, such as cooking-completed and cancelled, stay null, so
        // those texts are off.
        var host = new FrontHost(dataDirectory, new DeliverySmsNotificationTemplates
        {
            ChangeToNewStatus = "Hello @Model.Customer.Name! Order #@Model.Number (@Model.Order.Items.Count() dishes, @SmsTemplatesHelper.MoneyToString(Model.Order.ResultSum)) is taken.",
            ChangeToCookingStartedStatus = "Order #@Model.Number: the kitchen has started on @string.Join(\", \", Model.Order.Items.Select(i => i.Product.Name)).",
            ChangeToOnWayStatus = "Order #@Model.Number is on its way to @Model.Address.Reduced with @Model.Courier.Name, by @SmsTemplatesHelper.GeneralShortDateFormat(Model.ExpectedDeliverTime.Value).",
            ChangeToDeliveredStatus = "Order #@Model.Number is delivered. Enjoy your meal!",
            SumChange = "Order #@Model.Number now comes to @SmsTemplatesHelper.MoneyToString(Model.Order.ResultSum).",
        }, CultureInfo.GetCultureInfo("de-DE"));

        // Built after the host, since the front sets PluginContext's services before it creates a
        // plug-in.
        var plugin = new DeliverySmsPlugin();

        // The two prices add up to 19.5, which is the FullSum and ResultSum given to the delivery.
        var pizza = new ProductItem { Product = new Product { Name = "Pizza Margherita" }, Price = 12.5m, ResultSum = 12.5m };
        var salad = new ProductItem { Product = new Product { Name = "Greek salad" }, Price = 7m, ResultSum = 7m };
        // The address has no Building, so the short address leaves that part out. The on-way
        // template reads ExpectedDeliverTime.Value, so this time has to be set.
        var delivery = new DeliveryOrder
        {
            Number = 42,
            Phone = "+15550100",
            DeliveryStatus = DeliveryStatus.New,
            FullSum = 19.5m,
            ResultSum = 19.5m,
            Items = new IOrderItem[] { pizza, salad },
            Client = new Client { Name = "Ann" },
            Courier = new User { Name = "Bob" },
            ExpectedDeliverTime = DateTime.Now.AddMinutes(45),
            Address = new Address { Street = new Street { Name = "Elm Street", City = new Named { Name = "Springfield" } }, House = "12", Flat = "3" },
        };

        var sent = 0;
        // Each step edits the shared delivery, hands it to the host and waits until the text count
        // passes the last one seen. So every step must cause at least one new text, and each step
        // starts only after the previous one's text.
        void Change(Action change)
        {
            change();
            host.ChangeDelivery(delivery);
            host.WaitFor(() => host.Texts.Count > sent);
            sent = host.Texts.Count;
        }

        // No edit: the delivery is reported as it is, in status New, for the new-status text.
        Change(() => { });
        // The delivery status has no cooking value, so cooking is signalled by setting the items'
        // status.
        Change(() => pizza.Status = salad.Status = OrderItemStatus.CookingStarted);
        Change(() => delivery.DeliveryStatus = DeliveryStatus.OnWay);
        Change(() => { delivery.DeliveryStatus = DeliveryStatus.Delivered; delivery.ActualDeliverTime = DateTime.Now; });
        // Only the result sum moves, from 19.5 to 17.55, while FullSum stays at 19.5.
        Change(() => delivery.ResultSum = 17.55m);

        plugin.Dispose();
        Console.WriteLine();
        Console.WriteLine("Texts sent:");
        foreach (var text in host.Texts)
            Console.WriteLine("  " + text);
    }
}
