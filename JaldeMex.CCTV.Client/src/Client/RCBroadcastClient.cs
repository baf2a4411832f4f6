/*
 * Gives callers typed access to the remote broadcaster service, so they can create, close, look up
 * and query broadcasts and read the service status. Each operation comes in four forms. A Can
 * property asks the base class whether the named method may be called. A blocking call checks its
 * arguments and calls the service directly with Token. A Begin/End pair hands the method name and
 * an argument array to the base class's asynchronous invoke. The Begin and End calls of one
 * operation must use the same method name, and the argument array must follow the blocking
 * method's parameter order.
 */
using System;
using Galvoza.Core;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Client
{
    //==================================================================================================================
    public class RCBroadcastClient : RCServiceClient
    {
        #region Constructors

        internal RCBroadcastClient(RCServerClient client, IRCClientService service) : base(client, typeof(IRCBroadcaster), service)
        {}

        #endregion

        //==============================================================================================================
        #region Properties

        private IRCBroadcaster Service
        {
            // The cast uses as, so if the base holds a service that is not an IRCBroadcaster this
            // yields null, and the blocking methods then throw NullReferenceException.
            get { return base.Service as IRCBroadcaster; }
        }

        #endregion
        //==============================================================================================================
        #region CreateBroadcast

        public bool CanCreateBroadcast
        {
            get { return CanCallMethod("CreateBroadcast"); }
        }

        public IAsyncResult BeginCreateBroadcast(string name, string description, IRCTarget target, 
            RCParam[] parameters, AsyncCallback callback, object asyncState)
        {
            // Unlike the blocking form, nothing is checked here. The array order name,
            // description, target, parameters must match CreateBroadcast's parameters.
            return BeginInvoke("CreateBroadcast", new object[] { name, description, target, parameters }, callback, asyncState);
        }

        public RCBroadcast CreateBroadcast(string name, string description, IRCTarget target, params RCParam[] parameters)
        {
            // name must be non-null and non-empty and target non-null. description is not checked,
            // and calling with no trailing arguments passes an empty parameters array.
            ParamCheck.NotNullOrEmpty(name);
            ParamCheck.NotNull(target);
            return Service.CreateBroadcast(Token, name, description, target, parameters);
        }

        public RCBroadcast EndCreateBroadcast(IAsyncResult asyncResult)
        {
            // The result is cast with as, so a result of any other type comes back as null rather
            // than throwing.
            return EndInvoke("CreateBroadcast", asyncResult) as RCBroadcast;
        }

        #endregion
        //==============================================================================================================
        #region CloseBroadcast

        public bool CanCloseBroadcast
        {
            get { return CanCallMethod("CloseBroadcast"); }
        }

        public IAsyncResult BeginCloseBroadcast(string broadcastID, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("CloseBroadcast", new object[] { broadcastID, }, callback, asyncState);
        }

        public void CloseBroadcast(string broadcastID)
        {
            ParamCheck.NotNullOrEmpty(broadcastID);
            Service.CloseBroadcast(Token, broadcastID);
        }

        public void EndCloseBroadcast(IAsyncResult asyncResult)
        {
            EndInvoke("CloseBroadcast", asyncResult);
        }

        #endregion
        //==============================================================================================================
        #region GetBroadcastInfo

        public bool CanGetBroadcastInfo
        {
            get { return CanCallMethod("GetBroadcastInfo"); }
        }

        public IAsyncResult BeginGetBroadcastInfo(string broadcastID, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("GetBroadcastInfo", new object[] { broadcastID, }, callback, asyncState);
        }

        public RCBroadcast GetBroadcastInfo(string broadcastID)
        {
            ParamCheck.NotNullOrEmpty(broadcastID);
            return Service.GetBroadcastInfo(Token, broadcastID);
        }

        public RCBroadcast EndGetBroadcastInfo(IAsyncResult asyncResult)
        {
            return EndInvoke("GetBroadcastInfo", asyncResult) as RCBroadcast;
        }

        #endregion
        //==============================================================================================================
        #region QueryBroadcasts

        public bool CanQueryBroadcasts
        {
            get { return CanCallMethod("QueryBroadcasts"); }
        }

        public IAsyncResult BeginQueryBroadcasts(RCBroadcastQuery query, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("QueryBroadcasts", new object[] { query }, callback, asyncState);
        }

        public RCBroadcast[] QueryBroadcasts(RCBroadcastQuery query)
        {
            // Only the query object is checked; the returned array is passed back from the service
            // as is.
            ParamCheck.NotNull(query);
            return Service.QueryBroadcasts(Token, query);
        }

        public RCBroadcast[] EndQueryBroadcasts(IAsyncResult asyncResult)
        {
            return EndInvoke("QueryBroadcasts", asyncResult) as RCBroadcast[];
        }

        #endregion
        //==============================================================================================================
        #region GetStatus

        public bool CanGetStatus
        {
            get { return CanCallMethod("GetStatus"); }
        }

        public IAsyncResult BeginGetStatus(AsyncCallback callback, object asyncState)
        {
            // The blocking form takes only Token, so the argument array here is empty.
            return BeginInvoke("GetStatus", new object[] { }, callback, asyncState);
        }

        public RCBroadStatus GetStatus()
        {
            return Service.GetStatus(Token);
        }

        public RCBroadStatus EndGetStatus(IAsyncResult asyncResult)
        {
            return EndInvoke("GetStatus", asyncResult) as RCBroadStatus;
        }

        #endregion
    }
}
