using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using SLDuplexDependency.Web.Model;

namespace SLDuplexDependency.Web.Duplex
{
    /// <summary>
    /// This class is the interface for the default service handling the audit data from the 
    /// duplex line.
    /// </summary>
    [ServiceContract(Name = "DBAudit")]
    public interface IBrowserDuplex
    {
        /// <summary>
        /// This service maintains a duplex connection between javascript and the wcf service.
        /// </summary>
        /// <param name="data">Data that the trigger has dispatched</param>
        [OperationContract(IsOneWay = true)]
        void SendTriggerAuditData(string data);

        /// <summary>
        /// Request-reply, unlike SendTriggerAuditData: the caller waits for the employee list, and
        /// a service fault comes back to it instead of being dropped.
        /// </summary>
        [OperationContract]
        ObservableCollection<Employee> GetEmployeeList(DateTime startDate, DateTime endDate);

    }
}
