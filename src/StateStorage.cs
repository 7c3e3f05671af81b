/*
 * Keeps one row per delivery id in a single SQLite table: the sending event and the order's total
 * and result sums saved with it. The constructor opens the file and creates the table if it is
 * absent. SaveOrUpdate reads the row, adds it when it is missing and overwrites its values; Delete
 * and CleanupOldData remove rows. Dispose closes the context before the connection.
 */
using System;
using System.Data.Linq;
using System.Linq;
using Mono.Data.Sqlite;

namespace Brarovo.Front.Api.DeliverySms
{
    /// <summary>
    /// The saved NotificationStatus of each delivery, in an SQLite file through LINQ to SQL. Rows are
    /// read with SQL of its own, since LINQ queries on the table emit SQL that SQLite refuses.
    /// </summary>
    internal sealed class StateStorage : IDisposable
    {
        /// <summary>
        /// CleanupOldData drops the rows not modified for this long.
        /// </summary>
        private static readonly TimeSpan DataLifetime = TimeSpan.FromDays(7);

        private readonly SqliteConnection connection;
        private readonly DataContext context;

        public StateStorage(string path)
        {
            connection = new SqliteConnection("Data Source=" + path);
            connection.Open();
            context = new DataContext(connection);
            // IF NOT EXISTS keeps the rows of a file that already holds the table.
            context.ExecuteCommand(
                "CREATE TABLE IF NOT EXISTS NotificationStatus (DeliveryId GUID PRIMARY KEY, OrderTotalSum DECIMAL NOT NULL, " +
                "OrderResultSum DECIMAL NOT NULL, DeliverySmsSendingEvent INTEGER NOT NULL, ModificationTime DATETIME NOT NULL)");
        }

        public NotificationStatus TryGetByDeliveryId(Guid deliveryId)
        {
            // The {0} is passed as a parameter, and FirstOrDefault gives null when no row matches.
            // The returned entity is tracked by the context, which lets SaveOrUpdate and Delete
            // change or remove it.
            return context.ExecuteQuery<NotificationStatus>("SELECT * FROM NotificationStatus WHERE DeliveryId = {0}", deliveryId).FirstOrDefault();
        }

        /// <summary>
        /// A new row gets only its id before InsertOnSubmit. The other columns are set below for
        /// new and existing rows alike, and SubmitChanges writes them in one go.
        /// </summary>
        public void SaveOrUpdate(Guid deliveryId, DeliverySmsSendingEventType smsSendingEvent, decimal orderTotalSum, decimal orderResultSum)
        {
            var status = TryGetByDeliveryId(deliveryId);
            if (status == null)
            {
                status = new NotificationStatus { DeliveryId = deliveryId };
                context.GetTable<NotificationStatus>().InsertOnSubmit(status);
            }

            status.DeliverySmsSendingEvent = smsSendingEvent;
            status.OrderTotalSum = orderTotalSum;
            status.OrderResultSum = orderResultSum;
            status.ModificationTime = DateTime.Now;
            context.SubmitChanges();
        }

        public void Delete(Guid deliveryId)
        {
            var status = TryGetByDeliveryId(deliveryId);
            if (status != null)
            {
                context.GetTable<NotificationStatus>().DeleteOnSubmit(status);
                context.SubmitChanges();
            }
        }

        public void CleanupOldData()
        {
            // Both sides use local time. For example, a row last saved Monday at noon is removed
            // by any cleanup that runs after the next Monday at noon.
            context.ExecuteCommand("DELETE FROM NotificationStatus WHERE ModificationTime < {0}", DateTime.Now - DataLifetime);
        }

        public void Dispose()
        {
            context.Dispose();
            connection.Dispose();
        }
    }
}
