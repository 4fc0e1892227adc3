/*
 * Declares the service contract and its callback contract, which lets the service call clients
 * back on their session.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using wcfDuplex.Model;

namespace wcfDuplex
{
    [ServiceContract(Namespace = "Silverlight", CallbackContract = typeof(IDuplexServiceClient))]
    public interface IDuplexService
    {
        /// <summary>
        /// One-way: the caller does not wait for registration to finish.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Connect(string id);

        [OperationContract(IsOneWay = false)]
        List<Author> GetEmployeeList(DateTime startDate, DateTime endDate);
    }

    [ServiceContract]
    public interface IDuplexServiceClient
    {
        [OperationContract(IsOneWay = true)]
        void SendTrainDelay(List<Author> delayInfo);
    }
}
