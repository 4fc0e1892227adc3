/*
 * Lets clients subscribe to database change notifications over a duplex WCF session. Subscribing
 * stores the caller's callback channel in SilverlightClientsList under its session id and hooks
 * Closing and Faulted, so the entry is removed when the session ends; unsubscribing removes it on
 * request.
 */
using System;
using System.ServiceModel;
using SLDuplexDependency.Web.Classes;

namespace SLDuplexDependency.Web.DBNotificationService
{
    /// <summary>
    /// Single means one instance serves every client and Multiple lets calls run in parallel, hence
    /// the shared syncRoot.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode=ConcurrencyMode.Multiple)]
    public class DBNotificationService : IDBNotificationService
    {
        private object syncRoot = new object();

        public void SubscribeToNotifications()
        {
            IDBNotificationCallbackContract callbackChannel = OperationContext.Current.GetCallbackChannel<IDBNotificationCallbackContract>();
            string currentSessionId = OperationContext.Current.Channel.SessionId;
            lock (syncRoot)
            {
                if (!(SilverlightClientsList.IsClientConnected(currentSessionId)))
                {
                    SilverlightClientsList.AddCallbackChannel(currentSessionId, callbackChannel);
                    // Handlers are attached only on a session's first subscription, so a repeated
                    // call does not register them twice.
                    OperationContext.Current.Channel.Closing += new EventHandler(Channel_Closing);
                    OperationContext.Current.Channel.Faulted += new EventHandler(Channel_Faulted);
                }
            }
        }
        void Channel_Closing(object sender, EventArgs e)
        {
            IContextChannel channel = (IContextChannel)sender;
            ClientDisconnect(channel.SessionId);
        }
        void Channel_Faulted(object sender, EventArgs e)
        {
            IContextChannel channel = (IContextChannel)sender;
            ClientDisconnect(channel.SessionId);
        }
        private void ClientDisconnect(string sessionId)
        {
            lock (syncRoot)
            {
                // Closing and Faulted can both lead here for one channel; checking under the lock
                // makes the later call do nothing.
                if (SilverlightClientsList.IsClientConnected(sessionId)) SilverlightClientsList.DeleteClient(sessionId);
            }
        }
        public void UnsubscribeToNotifications()
        {
            ClientDisconnect(OperationContext.Current.Channel.SessionId);
        }
    }
}
