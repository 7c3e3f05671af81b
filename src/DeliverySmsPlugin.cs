/*
 * Sends SMS notifications to delivery customers when a delivery order reaches a new status or when
 * the sums of its related orders change, and records what was sent so later events can be compared
 * with it. The constructor opens the local state store, then builds a settings stream. That stream
 * merges the host's settings changes with the current settings, caches them in
 * hostDeliverySettings and the template runner, and reduces them to an on/off flag. While the flag
 * is on, order change events are passed one at a time to DeliveryChangedHandler on a single
 * event-loop thread. The handler consults ShouldNotifyOnStatusChanged or ShouldNotifyOnSumChanged,
 * sends through SendSms and saves the new state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.DeliverySms.Extensions;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Localization.Resources;
using Brarovo.Framework.Common;

namespace Brarovo.Front.Api.DeliverySms
{
    public sealed class DeliverySmsPlugin : IFrontPlugin, IDisposable
    {
        /// <summary>
        /// Pause at the start of each handled event to give related delivery data time to settle.
        /// Handling runs on one thread, so this also delays every queued event behind it.
        /// </summary>
        private static readonly TimeSpan WaitSyncDeliveryData = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Window after the actual delivery time within which Delivered and Closed status SMS are
        /// still sent.
        /// </summary>
        private static readonly TimeSpan SmsActualTimeout = TimeSpan.FromMinutes(30);

        /// <summary>
        /// Per-delivery record of the last notified event and sums. Created in InitStorage and
        /// released on the event loop after Dispose.
        /// </summary>
        private StateStorage storage;
        private readonly IOperationServiceInternal operationServiceInternal;
        /// <summary>
        /// Latest settings, written by the settings stream. The initial value is pushed
        /// synchronously in InitSubscribers before any order event can be handled.
        /// </summary>
        private IDeliverySettings hostDeliverySettings;

        /// <summary>
        /// Holds the plug-in's resources.
        /// </summary>
        private readonly CompositeDisposable resourcesHolder = new CompositeDisposable();

        public DeliverySmsPlugin()
        {
            operationServiceInternal = PluginContext.Services.GetService<IOperationServiceInternal>();
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;

            // Storage must exist before InitSubscribers, which both hands it to the disposables
            // and starts handling events that read it.
            InitStorage();
            InitSubscribers();
        }

        /// <summary>
        /// Only reports the failure to the front as an error message; it does not stop the process.
        /// </summary>
        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs uhe)
        {
            PluginContext.Operations.AddErrorMessage(
                DeliverySmsLocalResources.DeliverySmsPluginCrashedFrontErrorMessage,
                DeliverySmsLocalResources.DeliverySms);
        }

        private void DeliveryChangedHandler(EntityChangedEventArgs<IDeliveryOrder> args)
        {
            Thread.Sleep(WaitSyncDeliveryData);
            var delivery = args.Entity;
            PluginContext.Log.InfoFormat("Delivery order {0} ({1}): {2}.", delivery.Number, delivery.Id, args.EventType);
            // A split order is notified only through its main part: a part whose SourceId is set
            // and differs from its DeliveryId is skipped.
            if (delivery.SourceId != null && delivery.SourceId != delivery.DeliveryId)
            {
                PluginContext.Log.InfoFormat(
                    "No sms for delivery order {0} ({1}): order is split and current part is not main.",
                    delivery.Number, delivery.Id);
                return;
            }

            if (args.EventType == EntityEventType.Remove)
            {
                PluginContext.Log.InfoFormat("No sms for delivery order {0} ({1}): order is removed.", delivery.Number, delivery.Id);
                // Removing the saved state ends tracking for this delivery.
                storage.Delete(delivery.DeliveryId);
                return;
            }

            IReadOnlyList<IDeliveryOrder> relatedDeliveries;
            try
            {
                relatedDeliveries = PluginContext.Operations.GetRelatedDeliveryOrders(delivery);
            }
            catch (EntityNotFoundException)
            {
                PluginContext.Log.InfoFormat("No sms for delivery order {0} ({1}): could not get related delivery orders.", delivery.Number, delivery.Id);
                return;
            }

            // Totals cover every related order returned for this delivery; they are what the saved
            // state's sums are compared with.
            var resultSum = relatedDeliveries.Sum(d => d.ResultSum);
            var fullSum = relatedDeliveries.Sum(d => d.FullSum);
            var savedState = storage.TryGetByDeliveryId(delivery.DeliveryId);
            var lastSavedSmsSendingEvent = savedState?.DeliverySmsSendingEvent;
            var currentSmsSendingEvent = delivery.GetDeliverySmsSendingEventType();
            if (ShouldNotifyOnStatusChanged(delivery, lastSavedSmsSendingEvent, currentSmsSendingEvent))
            {
                var deliveryModel = SmsModelConverter.ConvertDelivery(delivery, relatedDeliveries);
                // Tries the missed events from newest to oldest and sends only the first one that
                // has a template and yields a message. For example, with B and C missed and C's
                // template unchecked, B's SMS is sent.
                foreach (var sendingEventType in GetMissedDeliverySmsSendingEventTypes(currentSmsSendingEvent, lastSavedSmsSendingEvent))
                {
                    var smsTemplate = hostDeliverySettings.SmsNotificationTemplates.GetTemplate(sendingEventType);
                    if (string.IsNullOrEmpty(smsTemplate))
                    {
                        if (sendingEventType == currentSmsSendingEvent)
                        {
                            PluginContext.Log.InfoFormat("No sms for delivery order {0} ({1}): status template {2} is unchecked.", delivery.Number, delivery.Id, sendingEventType);
                        }
                        continue;
                    }

                    var message = SmsTemplatesRunner.GenerateSmsMessageSafe(deliveryModel, smsTemplate);
                    if (message == null)
                    {
                        PluginContext.Log.InfoFormat("No sms for delivery order {0} ({1}): sms is empty.", delivery.Number, delivery.Id);
                        continue;
                    }

                    // On a failed send nothing is saved, so the next change event for this order
                    // tries again.
                    if (!SendSms(delivery, message)) { return; }

                    // Saves the current event even when an older one was the one sent, so the
                    // older missed events are not sent later.
                    storage.SaveOrUpdate(delivery.DeliveryId, currentSmsSendingEvent, fullSum, resultSum);
                    break;
                }
            }
            else if (delivery.Status != OrderStatus.Closed && ShouldNotifyOnSumChanged(hostDeliverySettings, savedState, fullSum, resultSum, delivery) &&
                     delivery.DeliveryStatus.NotIn(DeliveryStatus.Cancelled, DeliveryStatus.Closed))
            {
                var smsTemplate = hostDeliverySettings.SmsNotificationTemplates.SumChange;
                if (string.IsNullOrEmpty(smsTemplate))
                {
                    PluginContext.Log.InfoFormat("No sum changed sms for delivery order {0} ({1}): template is unchecked.", delivery.Number, delivery.Id);
                    return;
                }

                var message = SmsTemplatesRunner.GenerateSmsMessageSafe(SmsModelConverter.ConvertDelivery(delivery, relatedDeliveries), smsTemplate);
                if (message == null)
                {
                    PluginContext.Log.InfoFormat("No sum changed sms for delivery order {0} ({1}): sms is empty.", delivery.Number, delivery.Id);
                    return;
                }

                if (!SendSms(delivery, message)) { return; }

                // Keeps the previously saved event so the status comparisons are unaffected; only
                // the sums move forward.
                storage.SaveOrUpdate(delivery.DeliveryId, savedState?.DeliverySmsSendingEvent ?? currentSmsSendingEvent, fullSum, resultSum);
            }
        }

        /// <summary>
        /// Collects every event value above the saved one (all values when none is saved) up to the
        /// current one, excluding Error, newest first, relying on the enum's numeric order. For
        /// example, with saved A and current D in the order A&lt;B&lt;C&lt;D, the result is D, C,
        /// B.
        /// </summary>
        private static List<DeliverySmsSendingEventType> GetMissedDeliverySmsSendingEventTypes(
            DeliverySmsSendingEventType currentSmsSendingEvent, DeliverySmsSendingEventType? lastSavedSmsSendingEvent)
        {
            var notSendedSmsSendingEvents = new List<DeliverySmsSendingEventType>();
            foreach (DeliverySmsSendingEventType smsEvent in Enum.GetValues(typeof(DeliverySmsSendingEventType)))
            {
                if (lastSavedSmsSendingEvent.HasValue && smsEvent <= lastSavedSmsSendingEvent) { continue; }
                if (smsEvent <= currentSmsSendingEvent && smsEvent != DeliverySmsSendingEventType.Error)
                {
                    notSendedSmsSendingEvents.Add(smsEvent);
                }
            }
            return notSendedSmsSendingEvents.OrderByDescending(smsEvent => smsEvent).ToList();
        }

        /// <summary>
        /// Returns true only when the service reports no error. Connection and other exceptions are
        /// logged and become false, so the caller skips saving state.
        /// </summary>
        private bool SendSms(IDeliveryOrder delivery, string message)
        {
            try
            {
                var result = operationServiceInternal.SendDeliverySms(delivery.Phone, message, delivery.Number, delivery);
                PluginContext.Log.InfoFormat("Send sms for delivery order {0} ({1}): message {2}.", delivery.Number, delivery.Id, message);
                if (result.IsError)
                {
                    PluginContext.Log.ErrorFormat("Error on sms sending: text \"{0}\", phone {1}, delivery #{2}: {3}", message, delivery.Phone, delivery.Number, result.ErrorText);
                }
                else
                {
                    PluginContext.Log.InfoFormat("Sms was successfully sent: text \"{0}\", phone {1}, delivery #{2}", message, delivery.Phone, delivery.Number);
                }
                return !result.IsError;
            }
            catch (ServerConnectionException)
            {
                PluginContext.Log.ErrorFormat("Error on sms sending. Connection is not available.");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Error on sms sending.", e);
            }
            return false;
        }

        /// <summary>
        /// Requires a saved state, because the sums are compared with those stored at the last SMS.
        /// For example, saved 100/90 with current 100/80 counts as a change; current 100/90 does
        /// not.
        /// </summary>
        private static bool ShouldNotifyOnSumChanged(IDeliverySettings deliverySettings, NotificationStatus notificationStatus, decimal orderTotalSum, decimal orderResultSum, IDeliveryOrder delivery)
        {
            if (notificationStatus == null)
            {
                PluginContext.Log.InfoFormat("No sum changed sms for delivery order {0} ({1}): there was no previous sms.", delivery.Number, delivery.Id);
                return false;
            }

            if (notificationStatus.OrderTotalSum == orderTotalSum && notificationStatus.OrderResultSum == orderResultSum)
            {
                PluginContext.Log.InfoFormat("No sum shanged sms for delivery order {0} ({1}): sum wasn't changed.", delivery.Number, delivery.Id);
                return false;
            }

            if (string.IsNullOrEmpty(deliverySettings.SmsNotificationTemplates.SumChange))
            {
                PluginContext.Log.InfoFormat("No sum changed sms for delivery order {0} ({1}): template is unchecked.", delivery.Number, delivery.Id);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks in order: the current event is past the saved one; self-service orders get no
        /// Waiting or OnWay SMS; the client has not opted out; Closed and Delivered are sent only
        /// within the time window.
        /// </summary>
        private static bool ShouldNotifyOnStatusChanged(
            IDeliveryOrder delivery,
            DeliverySmsSendingEventType? lastSavedSmsSendingEvent,
            DeliverySmsSendingEventType currentSmsSendingEvent)
        {
            if (delivery == null) { throw new ArgumentNullException(nameof(delivery)); }
            if (lastSavedSmsSendingEvent.HasValue && currentSmsSendingEvent <= lastSavedSmsSendingEvent)
            {
                PluginContext.Log.InfoFormat(
                    "No sms for delivery order {0} ({1}): sms for current or following status was already sent. Current status: {2}, Last saved status: {3} ",
                    delivery.Number,
                    delivery.Id,
                    currentSmsSendingEvent,
                    lastSavedSmsSendingEvent);
                return false;
            }
            if (delivery.OrderType.OrderServiceType == OrderServiceTypes.SELF_SERVICE && currentSmsSendingEvent.In(DeliverySmsSendingEventType.ChangeToWaitingStatus, DeliverySmsSendingEventType.ChangeToOnWayStatus))
            {
                PluginContext.Log.InfoFormat("No sms for delivery order {0} ({1}): order is self service, there is no sms for status {2}.", delivery.Number, delivery.Id, currentSmsSendingEvent);
                return false;
            }
            if (delivery.Client != null && !delivery.Client.ReceivesOrderStatusNotifications)
            {
                PluginContext.Log.InfoFormat("No sms for delivery order {0} ({1}): client doesn't receive notifications.", delivery.Number, delivery.Id);
                return false;
            }
            if (currentSmsSendingEvent == DeliverySmsSendingEventType.ChangeToClosedStatus)
            {
                // Closing after Delivered was already notified would add nothing, so it is
                // suppressed.
                if (lastSavedSmsSendingEvent.HasValue && lastSavedSmsSendingEvent.Value >= DeliverySmsSendingEventType.ChangeToDeliveredStatus)
                {
                    PluginContext.Log.InfoFormat("No sms for delivery order {0} ({1}): order is closed and sms for status 'Delivered' was already sent.", delivery.Number, delivery.Id);
                    return false;
                }
                if (!IsSmsActualByTime(delivery.ActualDeliverTime))
                {
                    PluginContext.Log.InfoFormat("No sms for delivery order {0} ({1}): sms is outdated.", delivery.Number, delivery.Id);
                    return false;
                }
            }

            if (currentSmsSendingEvent == DeliverySmsSendingEventType.ChangeToDeliveredStatus && !IsSmsActualByTime(delivery.ActualDeliverTime))
            {
                PluginContext.Log.InfoFormat("No sms for delivery order {0} ({1}): order is set delivered when it's outdated.", delivery.Number, delivery.Id);
                return false;
            }

            return true;
        }

        private static bool IsSmsActualByTime(DateTime? timeToCheck)
        {
            // False without an actual delivery time. Compared with local now: delivered 20 minutes
            // ago gives true, 40 minutes ago gives false, and a future time gives a negative span
            // and so true.
            return timeToCheck.HasValue && DateTime.Now - timeToCheck.Value < SmsActualTimeout;
        }

        public void Dispose()
        {
            // Detaches the handler, since the static domain event would otherwise keep this
            // instance reachable.
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomainOnUnhandledException;
            // The subscription was added first, so new events stop before the storage and thread
            // are released.
            resourcesHolder?.Dispose();
        }

        private void InitSubscribers()
        {
            // Carries the current host settings once, so the stream reacts at startup without
            // waiting for a change notification.
            var subject = new Subject<IDeliverySettings>();

            // Shared stream: each settings value updates the cached settings and the template
            // cache once, then is reduced to whether any SMS is enabled. DistinctUntilChanged
            // passes only transitions, so true, true, false yields true, false.
            var deliverySettingsStream = PluginContext.Notifications.DeliverySettingsChanged
                .Merge(subject)
                .Do(settings => hostDeliverySettings = settings)
                .Do(SmsTemplatesRunner.UpdateCachedTemplates)
                .Publish()
                .RefCount()
                .Select(settings => settings.IsAnySmsNotificationEnabled())
                .DistinctUntilChanged()
                .Publish()
                .RefCount();

            var enableStream = deliverySettingsStream.Where(enabled => enabled);
            var disableStream = deliverySettingsStream.Where(enabled => !enabled);

            // A foreground thread, so the program does not end before the event being handled has
            // saved its state.
            var eventLoopScheduler = new EventLoopScheduler(start => new Thread(start));
            // Each enable starts listening to order changes until the next disable. Every event is
            // handled one at a time on the event loop thread.
            var deliveryChangedSubscriber = enableStream
                .SelectMany(_ =>
                    PluginContext.Notifications.DeliveryOrderChanged
                        .TakeUntil(disableStream)
                )
                .ObserveOn(eventLoopScheduler)
                .Subscribe(DeliveryChangedHandler);

            // Pushed after the subscription exists, so it runs the Do steps synchronously and can
            // enable handling. Completing the subject leaves the host notifications feeding the
            // merge.
            subject.OnNext(PluginContext.Operations.GetHostDeliverySettings());
            subject.OnCompleted();
            subject.Dispose();

            resourcesHolder.Add(deliveryChangedSubscriber);
            // Released on the event loop, after the event being handled has saved its state.
            resourcesHolder.Add(new ScheduledDisposable(eventLoopScheduler, new CompositeDisposable(storage, eventLoopScheduler)));
        }

        private void InitStorage()
        {
            var pluginLocalStoragePath = PluginContext.Integration.GetDataStorageDirectoryPath();
            // The store file lives in the plug-in's data directory.
            storage = new StateStorage(Path.Combine(pluginLocalStoragePath, "NotificationStateStore.sdf"));
            storage.CleanupOldData();
        }
    }
}
