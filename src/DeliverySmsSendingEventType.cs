namespace Brarovo.Front.Api.DeliverySms
{
    /// <summary>
    /// The texts a delivery can get, in the order its statuses follow each other; the plug-in
    /// compares them by that order.
    /// </summary>
    public enum DeliverySmsSendingEventType
    {
        ChangeToUnconfirmedStatus,
        ChangeToNewStatus,
        ChangeToCookingStartedStatus,
        ChangeToCookingCompletedStatus,
        ChangeToWaitingStatus,
        ChangeToOnWayStatus,
        ChangeToDeliveredStatus,
        ChangeToClosedStatus,
        ChangeToCancelledStatus,
        Error,
    }
}
