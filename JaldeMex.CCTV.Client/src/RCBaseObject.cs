using System;
using System.Collections.Generic;

using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Base class for all rapid client object classes.  Provides generic ways
    /// to interact with the Remote object including invoking functions and 
    /// get/setting parameters
    /// 
    /// Inherits from BaseAsync to provide support for asynchronous behavior
    /// </summary>
    public class RCBaseObject : BaseAsync
    {
        /// <summary>
        /// Manages our client reference
        /// </summary>
        private Client.RCServerClient m_client;

        /// <summary>
        /// Default constructor
        /// </summary>
        public RCBaseObject() : base()
        {            
        }

        /// <summary>
        /// Simple helper method that fires a logged in event iff all
        /// required services (as stated by the derived class) are
        /// present
        /// </summary>
        private void FireLoggedInEvent()
        {
            // The list is rebuilt on every call, so a derived class may change its required
            // services between logins.
            TypeList tl = new TypeList();
            ListRequiredServices(tl);
            // An empty list would let the logged in event fire with no service check at all, so it
            // is rejected outright.
            if(tl.Count == 0)
            {
                throw new InvalidOperationException(
                    "Sub class must require at least one service");
            }

            // Every required service must be present. One missing service silently skips the
            // event, and it can only fire again on a later LoggedIn from the client.
            foreach(Type t in tl)
            {
                if(!m_client.HasService(t))
                {
                    return;
                }
            }
            
            // This reaches OnLoggedIn in the most derived class, where device hooks get attached.
            // Firing it twice without a logout in between would attach them twice.
            OnLoggedIn(new EventArgs());
        }

        /// <summary>
        /// Internal logged in event handler, will fire loggedIn event if required
        /// services are present
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InternalLoggedIn(object sender, EventArgs e)
        {
            FireLoggedInEvent();
        }

        /// <summary>
        /// Forward logged out event to the derived class
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InternalLoggedOut(object sender, EventArgs e)
        {
            // No service check is done on logout. Derived classes must cope with OnLoggedOut
            // running even when OnLoggedIn never fired.
            OnLoggedOut(e);
        }

        /// <summary>
        /// Helper method to throw an exception if we are not
        /// currently logged in
        /// </summary>
        protected void CheckLoggedIn()
        {
            if(!IsLoggedIn)
            {
                throw new InvalidOperationException(
                    "Client is not logged into server"
                    );
            }
        }

        /// <summary>
        /// Forces the derived classes to specify a list of
        /// services that are required before our logged in
        /// event gets triggered
        /// 
        /// The default implementation adds nothing to the list
        /// </summary>
        /// <param name="list">List to fill in</param>
        protected virtual void ListRequiredServices(TypeList list)
        {
        }

        /// <summary>
        /// Gets the service client for a specific service.  It is cast if
        /// you want to use some of the more useful functions in the
        /// client service implementation
        /// </summary>
        /// <param name="serviceType">Desired service type</param>
        /// <returns>service client</returns>
        /// <remarks>
        /// \note The service type is based on the interface type of the
        /// service -- not the implementation type of the client.  So
        /// this function really only works for interfaces that
        /// have entries in the client assembly such as IRCDeviceManager
        /// etc
        /// </remarks>
        protected Client.RCServiceClient GetServiceClient(Type serviceType)
        {
            // Returns null rather than throwing, so every caller of DeviceClient must handle a
            // null service client while logged out.
            if(!IsLoggedIn)
            {
                return null;
            }

            // The field is copied to a local because Dispose can set it to null between the check
            // and the call.
            Client.RCServerClient m_temp = m_client;
            if(m_temp == null)
            {
                return null;
            }

            return m_temp.GetServiceClient(serviceType);
        }

        /// <summary>
        /// Gets if we are currently logged in to the server
        /// </summary>
        protected bool IsLoggedIn
        {
            get
            {
                // False both before SetClient and after Dispose, since m_client is null in both
                // cases.
                return m_client != null && m_client.IsLoggedIn;
            }
        }

        /// <summary>
        /// Event raised when client has logged in to the server
        /// \note This is raised once all the required services that we 
        /// depend on are present
        /// </summary>
        /// <param name="e">Unused</param>
        protected virtual void OnLoggedIn(EventArgs e)
        {
        }

        /// <summary>
        /// Event raised when the client has logged out of the
        /// server (or the networking connection with the server has
        /// dropped)
        /// </summary>
        /// <param name="e">Unused</param>
        protected virtual void OnLoggedOut(EventArgs e)
        {
        }

        /// <summary>
        /// Overriden dispose routine so that we can cleanup our reference to the client
        /// </summary>
        /// <param name="disposing">disposing flag</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Client handlers are only detached on an explicit dispose. A finalizer pass
                // leaves the client holding references to this object.
                if (disposing)
                {
                    if (m_client != null)
                    {
                        m_client.LoggedIn -= new EventHandler(InternalLoggedIn);
                        m_client.LoggedOut -= new EventHandler(InternalLoggedOut);
                    }

                    // Derived classes get OnLoggedOut so they can unhook their own handlers. It
                    // runs while m_client is still set, so service lookups in the override still
                    // work.
                    OnLoggedOut(new EventArgs());
                    m_client = null;
                }
            }
            finally
            {
                // Base cleanup runs even if a derived OnLoggedOut throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Property to access the client reference directly
        /// </summary>
        protected Client.RCServerClient Client
        {
            get
            {
                return m_client;
            }
        }

        /// <summary>
        /// Sets the client reference for this control
        /// </summary>
        /// <param name="client">new client</param>
        /// <remarks>
        /// \note This function throws InvalidOperationException if the client
        /// reference has already been set for this object
        /// </remarks>
        public void SetClient(Client.RCServerClient client)
        {
            // The client can be bound only once for the life of the object. After Dispose the
            // field is null again, so SetClient would be accepted a second time.
            if (m_client != null)
            {
                throw new InvalidOperationException("Client has already been set on this control");
            }

            m_client = client;            
            
            // Handlers are attached before the IsLoggedIn check, so a login that happens during
            // the check is still seen. That same race can raise the logged in event twice.
            m_client.LoggedIn += new EventHandler(InternalLoggedIn);
            m_client.LoggedOut += new EventHandler(InternalLoggedOut);
            
            // A client that is already logged in raises no LoggedIn event for this late
            // subscriber, so the event is fired here by hand.
            if (m_client.IsLoggedIn)
            {
                FireLoggedInEvent();
            }

        }

        #region Parameter Methods
        /// <summary>
        /// Begin an async request to get a user parameter
        /// </summary>
        public IAsyncResult BeginGetUserParam(string paramName, AsyncCallback callback, object asyncState)
        {
            // The name must match the synchronous method GetUserParam, because the base class
            // invokes it by that name.
            return base.BeginInvoke("GetUserParam", new object[] { paramName }, callback, asyncState);
        }

        /// <summary>
        /// Synchronous call to get a user parameter
        /// </summary>
        public RCParam GetUserParam(string paramName)
        {
            // No client means a null result rather than an exception, the same as a failed call.
            if(m_client == null)
            {
                return null;
            }

            try
            {
                return m_client.GetUserParam(paramName);
            }
            catch(Exception e)
            {
                // Errors are logged and swallowed, so callers cannot tell a failure from a
                // parameter that does not exist.
                LOG.ERROR(
                    true,
                    "Failed to get user param: {0}",
                    e.Message
                    );
                return null;
            }
        }

        /// <summary>
        /// End an async request to get a user parameter
        /// </summary>
        public RCParam EndGetUserParam(IAsyncResult asyncResult)
        {
            return base.EndInvoke("GetUserParam", asyncResult) as RCParam;
        }

        /// <summary>
        /// Begin an async request to set a user param
        /// </summary>
        public void SetUserParamAsync(RCParam param)
        {
            // Fire and forget: there is no completion and no error reporting back to the caller.
            base.OneWayInvoke("SetUserParam", new object[] { param });
        }

        /// <summary>
        /// Synchronous call to set a user param
        /// </summary>
        /// <param name="param"></param>
        public void SetUserParam(RCParam param)
        {
            // With no client this does nothing, and the caller gets no indication.
            if(m_client == null)
            {
                return;
            }

            try
            {
                m_client.SetUserParam(param);
            }
            catch(Exception e)
            {
                // A failed set is only logged. The caller is not told.
                LOG.ERROR(
                    true,
                    "Failed to set user param: {0}",
                    e.Message
                    );
            }
        }
        #endregion

        
        /// <summary>
        /// Type list object used in the ListRequiredServices function
        /// </summary>
        protected sealed class TypeList : List<Type>
        {            
        }
    }
}
