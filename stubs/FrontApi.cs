// Stand-in for the front program's plug-in API: the declarations that the plug-in calls. The running
// host that implements them is FrontHost.cs.
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Organization;

namespace Brarovo.Front.Api
{
    /// <summary>The front's services, set by the front before it creates a plug-in.</summary>
    public static class PluginContext
    {
        public static IFrontServices Services { get; set; }
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
        public static ILog Log { get; set; }
        public static IIntegrationService Integration { get; set; }
    }

    public interface IFrontPlugin : IDisposable
    {
    }

    public interface IFrontServices
    {
        T GetService<T>();
    }

    public interface IOperationService
    {
        IDeliverySettings GetHostDeliverySettings();
        IReadOnlyList<IDeliveryOrder> GetRelatedDeliveryOrders(IDeliveryOrder delivery);
        IRestaurant GetHostRestaurant();
        void AddErrorMessage(string message, string caption);
    }

    public interface INotificationService
    {
        IObservable<IDeliverySettings> DeliverySettingsChanged { get; }
        IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged { get; }
    }

    public interface ILog
    {
        void InfoFormat(string format, params object[] args);
        void ErrorFormat(string format, params object[] args);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface IIntegrationService
    {
        string GetDataStorageDirectoryPath();
    }

    public interface IOperationServiceInternal
    {
        SmsSendingResult SendDeliverySms(string phone, string text, int deliveryNumber, IDeliveryOrder delivery);
    }

    public sealed class SmsSendingResult
    {
        public bool IsError { get; set; }
        public string ErrorText { get; set; }
    }
}

namespace Brarovo.Front.Api.Exceptions
{
    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(string message) : base(message) { }
    }

    public class ServerConnectionException : Exception
    {
        public ServerConnectionException(string message) : base(message) { }
    }
}

namespace Brarovo.Front.Api.Data.Common
{
    public enum EntityEventType
    {
        Add,
        Update,
        Remove,
    }

    public sealed class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(EntityEventType eventType, T entity)
        {
            EventType = eventType;
            Entity = entity;
        }

        public EntityEventType EventType { get; }
        public T Entity { get; }
    }
}
