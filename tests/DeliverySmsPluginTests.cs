/*
 * Drives DeliverySmsPlugin end to end through FrontHost. Each test builds a host with its
 * templates and a de-DE currency culture, creates the plug-in after it, pushes deliveries or
 * settings through the host, and then blocks until the plug-in logs a phrase that marks the end of
 * that step. Sent texts are read back from the host's kept list and compared with the templates as
 * rendered for the delivery, so most expected strings can be traced from StatusTemplates and
 * NewDelivery. Every test instance gets its own temporary data directory, which holds the
 * plug-in's SQLite state and is removed on Dispose. Parallel runs are turned off for the assembly,
 * because each host overwrites the static PluginContext.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Host;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brarovo.Front.Api.DeliverySms.Tests
{
    /// <summary>
    /// Runs DeliverySmsPlugin as the front does, through the stand-in front. The plug-in takes 3 s an
    /// event, so each test tells one story and waits for the log line that ends each step.
    /// </summary>
    public sealed class DeliverySmsPluginTests : IDisposable
    {
        /// <summary>
        /// Log phrase that marks a text handed to the gateway; Text waits for it before reading the
        /// last kept text.
        /// </summary>
        private const string Sent = "successfully sent";
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets a fresh directory. The
        /// persistence test shows the plug-in's NotificationStateStore.sdf file living here.
        /// </summary>
        private readonly string dataDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "delivery-sms-" + Guid.NewGuid())).FullName;
        private FrontHost host;
        private DeliverySmsPlugin plugin;

        public DeliverySmsPluginTests()
        {
            // Sets the culture for threads that don't set their own, including threads started
            // later. The expected texts, with "." as decimal separator and month-first dates, are
            // written for this culture.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
            // The plug-in is disposed before the directory holding its state is deleted. The null
            // check covers a test that failed before Start.
            plugin?.Dispose();
            Directory.Delete(dataDirectory, true);
        }

        /// <summary>
        /// Each status gets its own text, so an expected string shows which template fired. For
        /// example, number 7 and result sum 10 render the New template as "new 7 for 10".
        /// </summary>
        private static DeliverySmsNotificationTemplates StatusTemplates() => new DeliverySmsNotificationTemplates
        {
            ChangeToUnconfirmedStatus = "unconfirmed @Model.Number",
            ChangeToNewStatus = "new @Model.Number for @Model.Order.ResultSum",
            ChangeToCookingStartedStatus = "cooking started",
            ChangeToCookingCompletedStatus = "cooking completed",
            ChangeToWaitingStatus = "waiting",
            ChangeToDeliveredStatus = "delivered by @Model.Courier.Name",
            ChangeToClosedStatus = "closed",
            ChangeToCancelledStatus = "cancelled",
            SumChange = "sum @Model.Order.FullSum/@Model.Order.ResultSum",
        };

        /// <summary>
        /// The host must exist first, because its constructor points PluginContext at itself. The
        /// de-DE culture has 2 currency decimal digits, so the host's MinimumDenomination is 1 /
        /// 10^2 = 0.01.
        /// </summary>
        private void Start(DeliverySmsNotificationTemplates templates)
        {
            host = new FrontHost(dataDirectory, templates, CultureInfo.GetCultureInfo("de-DE"));
            plugin = new DeliverySmsPlugin();
        }

        /// <summary>
        /// Every new delivery starts in DeliveryStatus New with sums 10/10, a phone and courier
        /// Bob, so its first text is "new N for 10".
        /// </summary>
        private static DeliveryOrder NewDelivery(int number) => new DeliveryOrder
        {
            Number = number, Phone = "+15550100", DeliveryStatus = DeliveryStatus.New, FullSum = 10, ResultSum = 10, Courier = new User { Name = "Bob" },
        };

        /// <summary>Pushes the delivery to the plug-in and waits for the log line that ends its handling.</summary>
        private void Change(DeliveryOrder delivery, string endOfHandling, EntityEventType eventType = EntityEventType.Update)
        {
            // Only lines logged after this push are scanned, so the same phrase left by an earlier
            // step cannot end the wait. WaitFor polls every 50 ms for up to 30 s, and the phrase
            // is the assertion message on timeout.
            var logged = host.LogLines.Count;
            host.ChangeDelivery(delivery, eventType);
            Assert.True(host.WaitFor(() => host.LogLines.Skip(logged).Any(line => line.Contains(endOfHandling))), endOfHandling);
        }

        /// <summary>
        /// Valid only for a step that sends a text; a step that sends none times out on the Sent
        /// phrase and fails.
        /// </summary>
        private string Text(DeliveryOrder delivery)
        {
            Change(delivery, Sent);
            return host.Texts.Last();
        }

        /// <summary>
        /// Lines starting "INFO Delivery order" are counted as the events the plug-in actually
        /// handled. Pushes it ignored, for example while no plug-in is running, leave the count
        /// unchanged.
        /// </summary>
        private int HandledEvents() => host.LogLines.Count(line => line.StartsWith("INFO Delivery order"));

        [Fact]
        public void StatusTextsAreSentOnceEachAndFallBackToTheLatestSkippedTemplate()
        {
            var templates = StatusTemplates();
            // With no OnWay template, moving to OnWay must fall back to another template.
            templates.ChangeToOnWayStatus = null;
            Start(templates);
            var soup = new ProductItem { Product = new Product { Name = "Soup" } };
            // A deleted item left at the default status; the cooking texts below are expected with
            // it still in the order.
            var removedItem = new ProductItem { Product = new Product { Name = "Tea" }, Deleted = true };
            var delivery = NewDelivery(7);
            delivery.DeliveryStatus = DeliveryStatus.Unconfirmed;
            delivery.Items = new IOrderItem[] { soup, removedItem };

            Assert.Equal("unconfirmed 7", Text(delivery));
            delivery.DeliveryStatus = DeliveryStatus.New;
            Assert.Equal("new 7 for 10", Text(delivery));
            soup.Status = OrderItemStatus.CookingStarted;
            Assert.Equal("cooking started", Text(delivery));
            soup.Status = OrderItemStatus.CookingCompleted;
            Assert.Equal("cooking completed", Text(delivery));
            delivery.DeliveryStatus = DeliveryStatus.OnWay;
            // OnWay has no template, and the Waiting status was skipped over, so the expected text
            // is the Waiting template's.
            Assert.Equal("waiting", Text(delivery));
            delivery.DeliveryStatus = DeliveryStatus.New;
            // Stepping back to New sends nothing, because a later status was already texted.
            Change(delivery, "sms for current or following status was already sent");
            delivery.DeliveryStatus = DeliveryStatus.Delivered;
            // Delivery time set to now keeps the order inside the 30-minute window that the last
            // test checks.
            delivery.ActualDeliverTime = DateTime.Now;
            Assert.Equal("delivered by Bob", Text(delivery));
            delivery.DeliveryStatus = DeliveryStatus.Closed;
            // Closed after Delivered is not texted, so the total stays at six: unconfirmed, new,
            // two cooking texts, waiting and delivered.
            Change(delivery, "sms for status 'Delivered' was already sent");
            Assert.Equal(6, host.Texts.Count);
        }

        [Fact]
        public void ChangedSumIsTextedAfterAStatusTextButNotForClosedOrCancelledOrders()
        {
            Start(StatusTemplates());
            var delivery = NewDelivery(8);
            Text(delivery);
            // A second push with unchanged sums gives no text.
            Change(delivery, "sum wasn't changed");
            delivery.ResultSum = 9;
            // The sum template renders FullSum/ResultSum, here 10/9.
            Assert.Equal("sum 10/9", Text(delivery));
            delivery.Status = OrderStatus.Closed;
            delivery.ResultSum = 8;
            // With OrderStatus Closed, the new result sum 8 is not texted.
            Change(delivery, "already sent");
            delivery.Status = OrderStatus.New;
            delivery.DeliveryStatus = DeliveryStatus.Cancelled;
            Assert.Equal("cancelled", Text(delivery));
            delivery.ResultSum = 7;
            // After the Cancelled text, a changed sum is not texted either.
            Change(delivery, "already sent");
            Text(NewDelivery(9));
            // The full list proves that no sum text slipped in for the closed or the cancelled
            // order.
            Assert.Equal(new[] { "new 8 for 10", "sum 10/9", "cancelled", "new 9 for 10" }, host.Texts);
        }

        [Fact]
        public void RemovedDeliveryLosesItsSavedState()
        {
            Start(StatusTemplates());
            var delivery = NewDelivery(10);
            Text(delivery);
            // A Remove event drops the saved state, so the next push of the same delivery is
            // handled as a first sighting and gets the New text again.
            Change(delivery, "order is removed", EntityEventType.Remove);
            Assert.Equal("new 10 for 10", Text(delivery));
            Assert.Equal(2, host.Texts.Count);
        }

        [Fact]
        public void OnlyTheMainPartOfASplitOrderIsTextedWithTheSumOfEveryPart()
        {
            Start(StatusTemplates());
            var main = NewDelivery(11);
            // Both parts share number 11. The part points at the main delivery through SourceId
            // and adds its own result sum of 5.
            var part = NewDelivery(11);
            part.SourceId = main.DeliveryId;
            part.ResultSum = 5;
            // The part must reach the host first: GetRelatedDeliveryOrders finds parts only among
            // deliveries already pushed.
            Change(part, "current part is not main");
            // The expected sum is the main delivery's 10 plus the part's 5.
            Assert.Equal("new 11 for 15", Text(main));
            Assert.Single(host.Texts);
        }

        [Fact]
        public void SettingsChangesTurnHandlingOnAndOffAndBringNewTemplates()
        {
            // Every template is empty, so the first push below is expected to go unhandled.
            Start(new DeliverySmsNotificationTemplates());
            var first = NewDelivery(12);
            host.ChangeDelivery(first);
            host.ChangeSettings(new DeliverySmsNotificationTemplates { ChangeToNewStatus = "first @Model.Number" });
            // The earlier push of this delivery was not handled, so this push texts it with the
            // template that just arrived.
            Assert.Equal("first 12", Text(first));
            host.ChangeSettings(new DeliverySmsNotificationTemplates { ChangeToNewStatus = "second @Model.Number" });
            // A template change takes effect for the next delivery: number 13 renders the second
            // template.
            Assert.Equal("second 13", Text(NewDelivery(13)));
            host.ChangeSettings(new DeliverySmsNotificationTemplates());
            var third = NewDelivery(14);
            // Pushed while every template is empty again, so it does not count as handled.
            host.ChangeDelivery(third);
            host.ChangeSettings(new DeliverySmsNotificationTemplates { ChangeToNewStatus = "third @Model.Number" });
            Assert.Equal("third 14", Text(third));
            // Only the three pushes made while a template was set are counted: 12, 13 and the
            // second push of 14.
            Assert.Equal(3, HandledEvents());
        }

        [Fact]
        public void TemplatesReadTheWholeModelAndABrokenTemplateGivesNoText()
        {
            // The New template reads the client, the reduced address, each item with its
            // modifiers, payments, change, the rounded total and two times through
            // SmsTemplatesHelper.
            Start(new DeliverySmsNotificationTemplates
            {
                ChangeToNewStatus = "@Model.Customer.Name, @Model.Address.Reduced: @(string.Join(\"; \", Model.Order.Items.Select(i => i.Product.Name + \" x\" + i.Amount"
                    + " + string.Concat(i.Modifiers.Select(m => \" +\" + m.Name + \" x\" + m.Amount))))). Paid @(string.Join(\", \", Model.Order.Payments.Select(p =>"
                    + " (p.Type.IsCash ? \"cash \" : \"card \") + SmsTemplatesHelper.MoneyToString(p.Sum)))), change @SmsTemplatesHelper.MoneyToString(Model.Order.ChangeSum),"
                    + " total @SmsTemplatesHelper.RoundMoney(Model.Order.ResultSum), by @SmsTemplatesHelper.GeneralShortDateFormat(Model.ExpectedDeliverTime.Value),"
                    + " closed @SmsTemplatesHelper.GeneralShortDateFormat(Model.CloseTime.Value).",
                ChangeToCookingStartedStatus = "@Model.Nope",
            });
            ModifierItem Modifier(string name, decimal amount) => new ModifierItem { Product = new Product { Name = name }, Amount = amount };
            // A plain item of amount 2 with one assigned modifier, expected as "Soup x2 +Bread
            // x4".
            var soup = new ProductItem { Product = new Product { Name = "Soup" }, Amount = 2, AssignedModifiers = new[] { Modifier("Bread", 4) } };
            // In the expected text, the compound item of amount 2 shows as two halves of x1 each.
            // Its common Sauce x4 appears once as x2 under the first half, and each half keeps its
            // own modifier amount.
            var pizza = new CompoundItem
            {
                Amount = 2,
                CommonModifiers = new[] { Modifier("Sauce", 4) },
                PrimaryComponent = new Component { Product = new Product { Name = "Half A" }, Modifiers = new[] { Modifier("Cheese", 2) } },
                SecondaryComponent = new Component { Product = new Product { Name = "Half B" }, Modifiers = new[] { Modifier("Olives", 3) } },
            };
            var delivery = NewDelivery(15);
            delivery.Items = new IOrderItem[] { soup, pizza };
            delivery.FullSum = 105;
            // A result sum with three decimals, expected in the text as total 104.57.
            delivery.ResultSum = 104.567m;
            delivery.Payments = new[]
            {
                new PaymentItem { Sum = 100, Type = new PaymentType { Kind = PaymentTypeKind.Cash } },
                new PaymentItem { Sum = 20, Type = new PaymentType { Kind = PaymentTypeKind.Card } },
            };
            delivery.Client = new Client { Name = "Ann" };
            delivery.Address = new Address { Street = new Street { Name = "Elm Street", City = new Named { Name = "Springfield" } }, House = "12", Building = "2", Flat = "3" };
            delivery.ExpectedDeliverTime = new DateTime(2026, 12, 24, 18, 30, 0);
            delivery.ConfirmTime = new DateTime(2026, 12, 24, 17, 50, 0);
            // Model.CloseTime is expected to render this value (19:00). ConfirmTime is set but no
            // template reads it.
            delivery.DeliveryCloseTime = new DateTime(2026, 12, 24, 19, 0, 0);

            Assert.Equal("Ann, Springfield, Elm Street 12 bldg. 2, apt. 3: Soup x2 +Bread x4; Half A x1 +Sauce x2 +Cheese x2; Half B x1 +Olives x3."
                + " Paid cash 100.00 €, card 20.00 €, change 15.00 €, total 104.57, by 12/24/2026 18:30, closed 12/24/2026 19:00.", Text(delivery));
            soup.Status = OrderItemStatus.CookingStarted;
            // The broken template yields no text: the plug-in logs an error and reports an empty
            // sms, and the kept texts stay at one.
            Change(delivery, "sms is empty");
            Assert.Contains(host.LogLines, line => line.StartsWith("ERROR Can't generate message by model"));
            Assert.Single(host.Texts);
        }

        [Fact]
        public void FailedTextsAreLoggedAndSentAgainOnTheNextEvent()
        {
            Start(StatusTemplates());
            var noPhone = NewDelivery(16);
            noPhone.Phone = null;
            // With no phone, the host returns an error result instead of throwing. The whole
            // logged line, with an empty phone, is matched.
            Change(noPhone, "ERROR Error on sms sending: text \"new 16 for 10\", phone , delivery #16: The phone number is empty.");
            host.Offline = true;
            var offline = NewDelivery(17);
            // While offline, the host throws ServerConnectionException, and the plug-in is
            // expected to log that the connection is not available.
            Change(offline, "Connection is not available");
            host.Offline = false;
            // A failed send is not remembered as sent, so the same delivery pushed again is
            // texted.
            Assert.Equal("new 17 for 10", Text(offline));
            noPhone.Phone = "+15550100";
            Assert.Equal("new 16 for 10", Text(noPhone));
            // Only the two successful sends are kept; the two failures added nothing.
            Assert.Equal(2, host.Texts.Count);
        }

        [Fact]
        public void SavedStateOutlivesThePluginAndOldRowsAreDroppedAtStart()
        {
            Start(StatusTemplates());
            var texted = NewDelivery(19);
            Text(texted);
            plugin.Dispose();
            // Pushed while no plug-in runs, so it is not handled and not counted below.
            host.ChangeDelivery(texted);
            var forgotten = NewDelivery(20);
            // The first plug-in has already created this file and table, so the row can be
            // inserted before the second plug-in starts.
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(dataDirectory, "NotificationStateStore.sdf")))
            using (var command = new SqliteCommand("INSERT INTO NotificationStatus (DeliveryId, OrderTotalSum, OrderResultSum, DeliverySmsSendingEvent, ModificationTime) VALUES (@id, 10, 10, @event, @time)", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("@id", forgotten.DeliveryId);
                // The row claims the delivery already got the Cancelled text, which, if kept,
                // would block its New text. It is dated 100 days back so the restart drops it.
                command.Parameters.AddWithValue("@event", (int)DeliverySmsSendingEventType.ChangeToCancelledStatus);
                command.Parameters.AddWithValue("@time", DateTime.Now.AddDays(-100));
                command.ExecuteNonQuery();
            }

            plugin = new DeliverySmsPlugin();
            // This delivery's row survives the restart, so it gets no text again.
            Change(texted, "already sent");
            Assert.Equal("new 20 for 10", Text(forgotten));
            Assert.Equal(2, host.Texts.Count);
            // Three handled events: the first send, this push after the restart and the forgotten
            // delivery.
            Assert.Equal(3, HandledEvents());
        }

        [Fact]
        public void CrashNoticeShowsTheLocalizedStrings()
        {
            Start(StatusTemplates());
            // Calls the plug-in's private crash handler directly, with no sender and a
            // non-terminating exception.
            typeof(DeliverySmsPlugin).GetMethod("CurrentDomainOnUnhandledException", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(plugin, new object[] { null, new UnhandledExceptionEventArgs(new Exception(), false) });
            // The host stores the message as "caption: message", so this checks both localized
            // strings.
            Assert.Equal("Delivery SMS: The delivery SMS plug-in has failed. Delivery customers get no texts until the front is restarted.", host.ErrorMessages.Single());
        }

        [Fact]
        public void NoTextForSelfServiceTransitOptedOutClientsOrDeliveredAndClosedOrdersOlderThan30Minutes()
        {
            Start(StatusTemplates());
            var selfService = NewDelivery(21);
            selfService.OrderType = new OrderType { OrderServiceType = OrderServiceTypes.SELF_SERVICE };
            // A self-service order is expected to get no text, even in a status that has a
            // template.
            selfService.DeliveryStatus = DeliveryStatus.Waiting;
            Change(selfService, "order is self service");
            var optedOut = NewDelivery(22);
            optedOut.Client = new Client { ReceivesOrderStatusNotifications = false };
            Change(optedOut, "client doesn't receive notifications");
            var lateDelivered = NewDelivery(23);
            lateDelivered.DeliveryStatus = DeliveryStatus.Delivered;
            // Delivered 31 minutes ago lies outside the 30-minute window.
            lateDelivered.ActualDeliverTime = DateTime.Now.AddMinutes(-31);
            Change(lateDelivered, "order is set delivered when it's outdated");
            var lateClosed = NewDelivery(24);
            lateClosed.DeliveryStatus = DeliveryStatus.Closed;
            lateClosed.ActualDeliverTime = DateTime.Now.AddMinutes(-31);
            Change(lateClosed, "sms is outdated");
            // Each of the four skipped deliveries was new to the plug-in, so four log lines
            // mentioning no previous sms are expected.
            Assert.True(host.WaitFor(() => host.LogLines.Count(line => line.Contains("there was no previous sms")) == 4));
            var closed = NewDelivery(25);
            closed.DeliveryStatus = DeliveryStatus.Closed;
            // Closed, but delivered 29 minutes ago: inside the window, so the Closed template is
            // sent.
            closed.ActualDeliverTime = DateTime.Now.AddMinutes(-29);
            Assert.Equal("closed", Text(closed));
            Assert.Single(host.Texts);
        }
    }
}
