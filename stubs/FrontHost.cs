// Stand-in for the front program that loads the plug-in: it sets PluginContext, implements the
// services the plug-in calls and pushes delivery and settings changes to it as the front does. Its
// SMS gateway prints and keeps each text instead of sending it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Host
{
    public sealed class FrontHost : IFrontServices, IOperationService, INotificationService, ILog, IIntegrationService, IOperationServiceInternal
    {
        private readonly Subject<IDeliverySettings> deliverySettingsChanged = new Subject<IDeliverySettings>();
        private readonly Subject<EntityChangedEventArgs<IDeliveryOrder>> deliveryOrderChanged = new Subject<EntityChangedEventArgs<IDeliveryOrder>>();
        private readonly Dictionary<Guid, IDeliveryOrder> deliveries = new Dictionary<Guid, IDeliveryOrder>();
        private readonly List<string> texts = new List<string>();
        private readonly List<string> logLines = new List<string>();
        private readonly string dataDirectory;
        private readonly Restaurant restaurant;
        private IDeliverySettings deliverySettings;

        /// <summary>Sets PluginContext to this host; a plug-in created after it runs on it.</summary>
        public FrontHost(string dataDirectory, DeliverySmsNotificationTemplates templates, CultureInfo currencyCulture)
        {
            this.dataDirectory = dataDirectory;
            deliverySettings = new DeliverySettings { SmsNotificationTemplates = templates };
            var format = currencyCulture.NumberFormat;
            restaurant = new Restaurant { FormatInfo = format, MinimumDenomination = 1m / (decimal)Math.Pow(10, format.CurrencyDecimalDigits) };
            PluginContext.Services = this;
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
            PluginContext.Log = this;
            PluginContext.Integration = this;
        }

        /// <summary>While true, the SMS gateway cannot be reached.</summary>
        public bool Offline { get; set; }

        public List<string> ErrorMessages { get; } = new List<string>();

        public IReadOnlyList<string> Texts { get { lock (texts) return texts.ToList(); } }

        public IReadOnlyList<string> LogLines { get { lock (logLines) return logLines.ToList(); } }

        public IObservable<IDeliverySettings> DeliverySettingsChanged => deliverySettingsChanged;

        public IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged => deliveryOrderChanged;

        public void ChangeSettings(DeliverySmsNotificationTemplates templates)
        {
            deliverySettings = new DeliverySettings { SmsNotificationTemplates = templates };
            deliverySettingsChanged.OnNext(deliverySettings);
        }

        /// <summary>Records the delivery as the front's and tells the plug-in it changed.</summary>
        public void ChangeDelivery(IDeliveryOrder delivery, EntityEventType eventType = EntityEventType.Update)
        {
            lock (deliveries) deliveries[delivery.DeliveryId] = delivery;
            deliveryOrderChanged.OnNext(new EntityChangedEventArgs<IDeliveryOrder>(eventType, delivery));
        }

        /// <summary>Waits until the condition holds, at most the given time; the plug-in takes 3 s an event.</summary>
        public bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            return SpinWait.SpinUntil(() => { Thread.Sleep(50); return condition(); }, TimeSpan.FromSeconds(seconds));
        }

        public T GetService<T>() => (T)(object)this;

        public IDeliverySettings GetHostDeliverySettings() => deliverySettings;

        public IRestaurant GetHostRestaurant() => restaurant;

        /// <summary>The delivery itself, then the parts split from it.</summary>
        public IReadOnlyList<IDeliveryOrder> GetRelatedDeliveryOrders(IDeliveryOrder delivery)
        {
            lock (deliveries)
            {
                if (!deliveries.ContainsKey(delivery.DeliveryId))
                    throw new EntityNotFoundException($"Delivery {delivery.DeliveryId} is not found.");
                return new[] { delivery }
                    .Concat(deliveries.Values.Where(d => d.SourceId == delivery.DeliveryId && d.DeliveryId != delivery.DeliveryId))
                    .ToList();
            }
        }

        public void AddErrorMessage(string message, string caption)
        {
            Console.WriteLine($"ERROR MESSAGE [{caption}]: {message}");
            ErrorMessages.Add(caption + ": " + message);
        }

        public string GetDataStorageDirectoryPath() => dataDirectory;

        public SmsSendingResult SendDeliverySms(string phone, string text, int deliveryNumber, IDeliveryOrder delivery)
        {
            if (Offline)
                throw new ServerConnectionException("The SMS gateway is not reachable.");
            if (string.IsNullOrEmpty(phone))
                return new SmsSendingResult { IsError = true, ErrorText = "The phone number is empty." };
            Console.WriteLine($"SMS to {phone} for delivery #{deliveryNumber}: {text}");
            lock (texts) texts.Add(text);
            return new SmsSendingResult();
        }

        public void InfoFormat(string format, params object[] args) => Write("INFO", string.Format(format, args));

        public void ErrorFormat(string format, params object[] args) => Write("ERROR", string.Format(format, args));

        public void Error(string message) => Write("ERROR", message);

        public void Error(string message, Exception exception) => Write("ERROR", message + " " + exception);

        private void Write(string level, string line)
        {
            Console.WriteLine($"{level} {line}");
            lock (logLines) logLines.Add(level + " " + line);
        }
    }
}
