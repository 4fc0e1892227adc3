/*
 * Callback contract the server invokes on each subscribed client; it is one-way, so no reply is
 * awaited.
 */
using System.ServiceModel;

namespace SLDuplexDependency.Web.DBNotificationService
{
    [ServiceContract]
    public interface IDBNotificationCallbackContract
    {
        [OperationContract(IsOneWay = true)]
        void SendNotificationToClients(string data);
    }
}
