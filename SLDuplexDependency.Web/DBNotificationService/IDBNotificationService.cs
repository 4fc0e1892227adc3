/*
 * Duplex contract exposed as DBNotification: clients subscribe or unsubscribe through one-way
 * calls, and the server calls back through IDBNotificationCallbackContract.
 */
using System.ServiceModel;

namespace SLDuplexDependency.Web.DBNotificationService
{
    [ServiceContract(Name = "DBNotification", CallbackContract = typeof(IDBNotificationCallbackContract))]
    public interface IDBNotificationService
    {
        [OperationContract(IsOneWay = true)]
        void SubscribeToNotifications();

        [OperationContract(IsOneWay = true)]
        void UnsubscribeToNotifications();
    }
}
