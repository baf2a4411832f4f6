/*
 * RCUserControl passes change notifications from the user-manager service client on to its own
 * designer-visible events, and wraps that client's operations in synchronous methods and Begin/End
 * pairs. OnLoggedIn attaches seven handlers to the client and OnLoggedOut detaches them. Deletions
 * and membership changes already carry the IDs the events need, so they are raised straight away
 * on the control's thread. Additions and updates carry only an ID, so the full record is first
 * fetched with an asynchronous query, and the query's callback raises one event per returned
 * record. The synchronous methods give null, an empty array or no action when not logged in or
 * when the client lacks the capability.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV.Client;

namespace JaldeMex.CCTV.UI
{
    public partial class RCUserControl : RCBaseControl
    {
        #region Event Constants
        //User Events
        private const string EventUserAdded = "EventUserAdded";
        /// <summary>
        /// Each constant's value is used three ways: as the handler key for AddHandler,
        /// RemoveHandler and CallEventAsync, as the async state passed to the client's queries, and
        /// as text that ArgsForEvent(string, string) searches for "group" or "user". A new or
        /// renamed value must keep that word and stay unique.
        /// </summary>
        private const string EventGroupAdded = "EventGroupAdded";
        private const string EventUserDeleted = "EventUserDeleted";
        private const string EventGroupDeleted = "EventGroupDeleted";
        private const string EventUserModified = "EventUserModified";
        private const string EventGroupModified = "EventGroupModified";
        private const string EventGroupMembersChanged = "EventGroupMembersChanged";
        #endregion

        #region Server Events
        /// <summary>
        /// Each event stores and removes its handlers in the base class's handler store under its
        /// constant. The matching On* method below raises it.
        /// </summary>
        [Browsable(true),Category("PelviVel")]
        public event RCUserEventHandler UserAdded       { add { AddHandler(EventUserAdded,        value); } remove { RemoveHandler(EventUserAdded,       value); } }
        [Browsable(true),Category("PelviVel")]
        public event RCUserEventHandler GroupAdded      { add { AddHandler(EventGroupAdded,       value); } remove { RemoveHandler(EventGroupAdded,      value); } }
        [Browsable(true),Category("PelviVel")]
        public event RCUserEventHandler GroupMembersChanged { add { AddHandler(EventGroupMembersChanged,       value); } remove { RemoveHandler(EventGroupMembersChanged,      value); } }
        [Browsable(true),Category("PelviVel")]
        public event RCUserEventHandler UserModified      { add { AddHandler(EventUserModified,       value); } remove { RemoveHandler(EventUserModified,      value); } }
        [Browsable(true),Category("PelviVel")]
        public event RCUserEventHandler GroupModified     { add { AddHandler(EventGroupModified,      value); } remove { RemoveHandler(EventGroupModified,     value); } }
        [Browsable(true),Category("PelviVel")]
        public event RCUserEventHandler UserDeleted       { add { AddHandler(EventUserDeleted,        value); } remove { RemoveHandler(EventUserDeleted,       value); } }
        [Browsable(true),Category("PelviVel")]
        public event RCUserEventHandler GroupDeleted      { add { AddHandler(EventGroupDeleted,       value); } remove { RemoveHandler(EventGroupDeleted,      value); } }
        #endregion

        /// <summary>
        /// EventTarget is a short-lived holder for the pieces of one notification. ArgsForEvent
        /// checks that the pieces needed by the given event kind are present and copies them into a
        /// fresh RCUserEventArgs.
        /// </summary>
        private class EventTarget
        {
            private string            m_userID;
            private string            m_groupID;
            private RCUser            m_user;
            private RCGroup           m_group;
            /// <summary>
            /// UserIDs starts as an empty list rather than null. It becomes null only if a caller
            /// assigns null.
            /// </summary>
            private StringList        m_userIDs = new StringList();
            private RCUserEventHandler m_callback;
            private object            m_callbackState;
            
            #region Public Methods
            /// <summary>
            /// The switch fills only the fields of the args that belong to the event kind and
            /// throws ArgumentException if a needed piece is missing or the name is unknown. For
            /// example, EventGroupDeleted with GroupID "g1" yields GroupIDs = ["g1"] and leaves
            /// User and Group unset. EventUserAdded with no User throws.
            /// </summary>
            public RCUserEventArgs ArgsForEvent(String evt)
            {
                RCUserEventArgs args = new RCUserEventArgs();
                switch(evt)
                {
                    case EventGroupAdded:
                        if (Group == null)
                            throw new ArgumentException("Expecting valid group");
                        args.Group = Group;
                        break;
                    case EventGroupModified:
                        if (Group == null)
                            throw new ArgumentException("Expecting valid group");
                        args.Group = Group;
                        break;
                    case EventGroupDeleted:
                        if (GroupID == null)
                            throw new ArgumentException("Expecting valid group ID");
                        args.GroupIDs = new String[] {GroupID};
                        break;
                    case EventGroupMembersChanged:
                        // A membership change needs both the group and the list of users. An empty
                        // UserIDs list passes this check and produces an empty UserIDs array.
                        if (GroupID == null || UserIDs == null)
                            throw new ArgumentException("Expecting valid group ID and User IDs");
                        args.GroupIDs = new String[] {GroupID};
                        args.UserIDs = UserIDs.ToArray();
                        break;
                    case EventUserAdded:
                        if (User == null)
                            throw new ArgumentException("Expecting valid user");
                        args.User = User;
                        break;
                    case EventUserModified:
                        if (User == null)
                            throw new ArgumentException("Expecting valid user");
                        args.User = User;
                        break;
                    case EventUserDeleted:
                        if (UserID == null)
                            throw new ArgumentException("Expecting valid user ID");
                        args.UserIDs = new String[] { UserID };
                        break;
                    default:
                        throw new ArgumentException("Unknown event type");
                }
                return args;
            }
            #endregion

            #region Public Properties
            /// <summary>
            /// The setter also copies the user's UserID, so the assigned value must not be null,
            /// because its UserID is read at once.
            /// </summary>
            public RCUser User
            {
                get { return m_user; }
                set
                {
                    m_user   = value;
                    m_userID = m_user.UserID;
                }
            }
            /// <summary>
            /// Like User, this setter reads GroupID from the value at once, so a null group cannot
            /// be assigned.
            /// </summary>
            public RCGroup Group
            {
                get { return m_group; }
                set
                {
                    m_group   = value;
                    m_groupID = m_group.GroupID;
                }
            }
            public String UserID
            {
                get { return m_userID; }
                set { m_userID = value; }
            }
            public String GroupID
            {
                get { return m_groupID; }
                set { m_groupID = value; }
            }
            public StringList UserIDs
            {
                get { return m_userIDs; }
                set { m_userIDs = value; }
            }
            public RCUserEventHandler Callback
            {
                get { return m_callback;  }
                set { m_callback = value; }
            }
            public Object State
            {
                get { return m_callbackState;  }
                set { m_callbackState = value; }
            }
            #endregion
        }

        #region Helper Methods
        /// <summary>
        /// Each ArgsForEvent overload builds a throwaway EventTarget from the data available at its
        /// call site and lets the target's ArgsForEvent validate it. A mismatch between event name
        /// and supplied data surfaces as an ArgumentException.
        /// </summary>
        private RCUserEventArgs ArgsForEvent(String evt, RCGroup group)
        {
            EventTarget et = new EventTarget();
            et.Group = group;
            return et.ArgsForEvent(evt);
        }
        private RCUserEventArgs ArgsForEvent(String evt, RCUser user)
        {
            EventTarget et = new EventTarget();
            et.User= user;
            return et.ArgsForEvent(evt);
        }

        /// <summary>
        /// The lowercased event name decides which field receives the ID. "EventGroupDeleted"
        /// contains "group", so the ID becomes GroupID. "EventUserDeleted" contains "user", so it
        /// becomes UserID. A name containing neither word leaves both fields unset, and the later
        /// check then throws.
        /// </summary>
        private RCUserEventArgs ArgsForEvent(String userOrGroupEvent, String userOrGroupID)
        {
            EventTarget et = new EventTarget();
            if (userOrGroupEvent.ToLower().Contains("group"))
            {
                et.GroupID = userOrGroupID;
            }
            if (userOrGroupEvent.ToLower().Contains("user"))
            {
                et.UserID = userOrGroupID;
            }
            return et.ArgsForEvent(userOrGroupEvent);
        }
        private RCUserEventArgs ArgsForEvent(String evt, RCUser user, String groupID)
        {
            EventTarget et = new EventTarget();
            et.User    = user;
            et.GroupID = groupID;
            return et.ArgsForEvent(evt);
        }
        /// <summary>
        /// Used for membership changes, where the client supplies the member IDs and the group ID
        /// separately.
        /// </summary>
        private RCUserEventArgs ArgsForEvent(String evt, StringList userIDs, String groupID)
        {
            EventTarget et = new EventTarget();
            et.UserIDs = userIDs;
            et.GroupID = groupID;
            return et.ArgsForEvent(evt);
        }
        #endregion

        #region Event Issuers
        /// <summary>
        /// Each issuer is protected virtual so a derived control can intercept an event. Each one
        /// hands the args to the base class's CallEventAsync under the matching key.
        /// </summary>
        protected virtual void OnUserAdded(RCUserEventArgs args)          { CallEventAsync(EventUserAdded,        args); }
        protected virtual void OnGroupAdded(RCUserEventArgs args)         { CallEventAsync(EventGroupAdded,       args); }
        protected virtual void OnUserModified(RCUserEventArgs args)       { CallEventAsync(EventUserModified,     args); }
        protected virtual void OnGroupModified(RCUserEventArgs args)      { CallEventAsync(EventGroupModified,    args); }
        protected virtual void OnUserDeleted(RCUserEventArgs args)        { CallEventAsync(EventUserDeleted,      args); }
        protected virtual void OnGroupDeleted(RCUserEventArgs args)       { CallEventAsync(EventGroupDeleted,     args); }
        protected virtual void OnGroupMembersChanged(RCUserEventArgs args){ CallEventAsync(EventGroupMembersChanged, args); }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The client may raise this on another thread. When InvokeRequired is true, the handler
        /// re-posts itself through BeginInvoke with the same arguments and returns, so the args are
        /// built and the event raised on the control's thread. The client's ID collection is
        /// wrapped in a StringList to fit the ArgsForEvent overload.
        /// </summary>
        private void OnClientGroupMembersChanged(Object sender, RCGroupMembersEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new RCGroupMembersHandler(OnClientGroupMembersChanged),new object[] { sender, e });
                return;
            }
            RCUserEventArgs args = ArgsForEvent(EventGroupMembersChanged, new StringList(e.UserIDs), e.GroupID);
            OnGroupMembersChanged(args);
        }
        /// <summary>
        /// The client notice carries only the group ID, so the full group is fetched
        /// asynchronously. EventGroupAdded travels as the async state so that OnQueryGroupsComplete
        /// knows which event to raise. When not logged in or unable to query groups, no event is
        /// raised. No thread marshalling is needed here because the completion callback does it.
        /// </summary>
        private void OnClientGroupAdded(Object sender, RCGroupClientEventArgs e)
        {
            if (IsLoggedIn && UserClient.CanQueryGroups)
            {
                RCGroupQuery query = new RCGroupQuery();
                query.GroupIDs = new String[] { e.GroupID };
                UserClient.BeginQueryGroups(query, OnQueryGroupsComplete, EventGroupAdded);
            }
        }

        /// <summary>
        /// A deleted group cannot be queried, so the event is raised from the ID alone after
        /// switching to the control's thread.
        /// </summary>
        private void OnClientGroupDeleted(Object sender, RCGroupClientEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new RCGroupClientHandler(OnClientGroupDeleted), new object[] { sender, e });
                return;
            }
            RCUserEventArgs args = ArgsForEvent(EventGroupDeleted, e.GroupID);
            OnGroupDeleted(args);
        }

        /// <summary>
        /// Same query-then-raise path as a group addition, but EventGroupModified is passed as the
        /// state, so GroupModified is raised instead.
        /// </summary>
        private void OnClientGroupUpdated(Object sender, RCGroupClientEventArgs e)
        {
            if (IsLoggedIn && UserClient.CanQueryGroups)
            {
                RCGroupQuery query = new RCGroupQuery();
                query.GroupIDs = new String[] { e.GroupID };
                UserClient.BeginQueryGroups(query, OnQueryGroupsComplete, EventGroupModified);
            }
        }

        /// <summary>
        /// The full user record is fetched by ID, with EventUserAdded as the async state read by
        /// OnQueryUsersComplete.
        /// </summary>
        private void OnClientUserAdded(Object sender, RCUserClientEventArgs e)
        {
            if (IsLoggedIn && UserClient.CanQueryUsers)
            {
                RCUserQuery query = new RCUserQuery(new String[] { e.UserID });
                UserClient.BeginQueryUsers(query, OnQueryUsersComplete, EventUserAdded);
            }
        }

        /// <summary>
        /// Raised from the ID alone on the control's thread, since the user no longer exists to be
        /// queried.
        /// </summary>
        private void OnClientUserDeleted(Object sender, RCUserClientEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new RCUserClientHandler(OnClientUserDeleted), new object[] { sender, e });
                return;
            }
            RCUserEventArgs args = ArgsForEvent(EventUserDeleted, e.UserID);
            OnUserDeleted(args);
        }

        /// <summary>
        /// Same path as a user addition, but with EventUserModified as the state so that
        /// UserModified is raised.
        /// </summary>
        private void OnClientUserUpdated(Object sender, RCUserClientEventArgs e)
        {
            if (IsLoggedIn && UserClient.CanQueryUsers)
            {
                RCUserQuery query = new RCUserQuery(new String[] { e.UserID });
                UserClient.BeginQueryUsers(query, OnQueryUsersComplete, EventUserModified);
            }
        }
        
        /// <summary>
        /// The callback first moves itself to the control's thread, then ends the query and reads
        /// the event name back from AsyncState. One event is raised per returned group, so a query
        /// for "g7" returning one group raises one GroupAdded, and an empty result raises nothing.
        /// State values other than the two handled cases raise no event.
        /// </summary>
        private void OnQueryGroupsComplete(IAsyncResult asyncResult)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnQueryGroupsComplete), new object[] { asyncResult });
                return;
            }
            RCGroup[] groups      = UserClient.EndQueryGroups(asyncResult);
            String    eventToPost = asyncResult.AsyncState as string;
            foreach(RCGroup group in groups)
            {
                RCUserEventArgs args = ArgsForEvent(eventToPost,group);
                switch(eventToPost)
                {
                    case EventGroupAdded:
                        OnGroupAdded(args);
                        break;
                    case EventGroupModified:
                        OnGroupModified(args);
                        break;
                }
            }
        }
        /// <summary>
        /// This mirrors OnQueryGroupsComplete for users. It marshals to the control's thread, ends
        /// the query, and raises UserAdded or UserModified once per returned user, depending on the
        /// state string.
        /// </summary>
        private void OnQueryUsersComplete(IAsyncResult asyncResult)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnQueryUsersComplete), new object[] { asyncResult });
                return;
            }
            RCUser[] users       = UserClient.EndQueryUsers(asyncResult);
            String   eventToPost = asyncResult.AsyncState as string;
            foreach(RCUser user in users)
            {
                RCUserEventArgs args = ArgsForEvent(eventToPost,user);
                switch(eventToPost)
                {
                    case EventUserAdded:
                        OnUserAdded(args);
                        break;
                    case EventUserModified:
                        OnUserModified(args);
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// List this clients required services after basic required services
        /// </summary>
        /// <param name="list"></param>
        protected override void ListRequiredServices(TypeList list)
        {
            // IRCUserManager goes into the list before the base class appends its own entries.
            // UserClient resolves through this service type.
            list.Add(typeof(IRCUserManager));
            base.ListRequiredServices(list);
        }

        #region Client Event Handling
        /// <summary>
        /// The handlers are attached before the base login logic runs. OnLoggedOut must detach
        /// exactly the same set, or a handler stays on the client and fires again after the next
        /// login.
        /// </summary>
        protected override void OnLoggedIn(EventArgs e)
        {
            if (UserClient != null)
            {
                UserClient.GroupMembersChanged += OnClientGroupMembersChanged;
                UserClient.GroupAdded          += OnClientGroupAdded;
                UserClient.GroupDeleted        += OnClientGroupDeleted;
                UserClient.GroupUpdated        += OnClientGroupUpdated;
                UserClient.UserAdded           += OnClientUserAdded;
                UserClient.UserDeleted         += OnClientUserDeleted;
                UserClient.UserUpdated         += OnClientUserUpdated;
            }
            base.OnLoggedIn(e);
        }
        /// <summary>
        /// This mirrors OnLoggedIn handler for handler, so that no client notifications reach the
        /// control once it is logged out.
        /// </summary>
        protected override void OnLoggedOut(EventArgs e)
        {
            if (UserClient != null)
            {
                UserClient.GroupAdded          -= OnClientGroupAdded;
                UserClient.GroupMembersChanged -= OnClientGroupMembersChanged;
                UserClient.GroupDeleted        -= OnClientGroupDeleted;
                UserClient.GroupUpdated        -= OnClientGroupUpdated;
                UserClient.UserAdded           -= OnClientUserAdded;
                UserClient.UserDeleted         -= OnClientUserDeleted;
                UserClient.UserUpdated         -= OnClientUserUpdated;                
            }
            base.OnLoggedOut(e);
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The finally block makes sure the base class is disposed even if disposing the
            // designer components throws.
            try
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        
        #region User and Group Manager functionality

        #region Properties
        [Browsable(false)]
        protected RCUserClient UserClient
        {
            // The client is looked up from the base class on every access. The "as" cast gives
            // null if the registered service is not an RCUserClient. OnLoggedIn and OnLoggedOut
            // check for null, while the methods below rely on IsLoggedIn being checked first.
            get { return GetServiceClient(typeof(IRCUserManager)) as RCUserClient; }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// InitializeComponent applies the designer resources to the control.
        /// </summary>
        public RCUserControl()
        {
            InitializeComponent();
        }

        //Async methods
        public IAsyncResult BeginAddGroup(RCGroup group,AsyncCallback callback, Object asyncState)
        {
            // Each Begin method passes DoBeginInvoke the name of the synchronous method it stands
            // for, and the matching End method must pass the same name to DoEndInvoke. Renaming
            // one side alone breaks the pair.
            return DoBeginInvoke("AddGroup",new object[]{group},callback,asyncState);
        }
        public RCGroup AddGroup(RCGroup group)
        {
            // Returns null, rather than throwing, when not logged in or when the client cannot add
            // groups.
            return (IsLoggedIn && UserClient.CanAddGroup) ? UserClient.AddGroup(group) : null;
        }
        public RCGroup EndAddGroup(IAsyncResult asyncResult)
        {
            return DoEndInvoke("AddGroup", asyncResult) as RCGroup;
        }
        public IAsyncResult BeginAddUser(RCUser user,String groupID,String password,AsyncCallback callback, Object asyncState)
        {
            return DoBeginInvoke("AddUser",new object[]{user,groupID,password},callback,asyncState);
        }
        /// <summary>
        /// A user is created in two steps: the client adds the user to the group, then its password
        /// is set with a null old password. If password setting is not allowed, the user is still
        /// created and returned with no password set.
        /// </summary>
        public RCUser AddUser(RCUser user,String groupID,String password)
        {
            if (!IsLoggedIn || !UserClient.CanAddUser)
                return null;

            RCUser resultUser = UserClient.AddUser(user,groupID);
            SetUserPassword(resultUser.UserID,null,password);
            return resultUser;
        }
        public RCUser EndAddUser(IAsyncResult asyncResult)
        {
            return DoEndInvoke("AddUser",asyncResult) as RCUser;
        }
        public IAsyncResult BeginDeleteUser(String userID, AsyncCallback callback, Object asyncState)
        { 
            return DoBeginInvoke("DeleteUser",new object[]{userID},callback,asyncState);
        }
        /// <summary>
        /// When not logged in or not permitted, this does nothing and reports no error.
        /// </summary>
        public void DeleteUser(String userID)
        {
            if (IsLoggedIn && UserClient.CanDeleteUser)
                UserClient.DeleteUser(userID); 
        }
        public void EndDeleteUser(IAsyncResult asyncResult)
        {
            DoEndInvoke("DeleteUser",asyncResult);
        }
        public IAsyncResult BeginDeleteGroup(String groupID, AsyncCallback callback, Object asyncState)
        { 
            return DoBeginInvoke("DeleteGroup",new object[]{groupID},callback,asyncState);
        }
        /// <summary>
        /// When not logged in or not permitted, this does nothing and reports no error.
        /// </summary>
        public void DeleteGroup(String groupID)
        { 
            if (IsLoggedIn && UserClient.CanDeleteGroup)
                UserClient.DeleteGroup(groupID);
        }
        public void EndDeleteGroup(IAsyncResult asyncResult)
        { 
            DoEndInvoke("DeleteGroup", asyncResult);
        }
        public IAsyncResult BeginModifyUser(RCUser user, AsyncCallback callback, Object asyncState)
        {
            return DoBeginInvoke("ModifyUser",new object[]{user},callback,asyncState);
        }
        /// <summary>
        /// Returns the client's updated user, or null when not logged in or not permitted.
        /// </summary>
        public RCUser ModifyUser(RCUser user)
        { 
            return (IsLoggedIn && UserClient.CanUpdateUser) ? UserClient.UpdateUser(user) : null;  
        }
        public RCUser EndModifyUser(IAsyncResult asyncResult)
        { 
            return DoEndInvoke("ModifyUser",asyncResult) as RCUser;
        }
        public IAsyncResult BeginModifyGroup(RCGroup group, AsyncCallback callback, Object asyncState)
        {
            return DoBeginInvoke("ModifyGroup",new object[]{group},callback,asyncState);
        }
        /// <summary>
        /// Returns the client's updated group, or null when not logged in or not permitted.
        /// </summary>
        public RCGroup ModifyGroup(RCGroup group)
        { 
            return (IsLoggedIn && UserClient.CanUpdateGroup) ? UserClient.UpdateGroup(group) : null;
        }
        public RCGroup EndModifyGroup(IAsyncResult asyncResult)
        { 
            return DoEndInvoke("ModifyGroup",asyncResult) as RCGroup;
        }
        public IAsyncResult BeginAddUsersToGroup(String[] userIDs, String groupID, Boolean makePrimary, AsyncCallback callback, Object asyncState)
        { 
            // makePrimary is boxed into the argument array along with the IDs and passed through
            // to AddUsersToGroup unchanged.
            return DoBeginInvoke("AddUsersToGroup",new object[]{userIDs,groupID,makePrimary},callback,asyncState);
        }
        /// <summary>
        /// The call is skipped without notice when not logged in or when adding members is not
        /// allowed.
        /// </summary>
        public void AddUsersToGroup(String[] userIDs, String groupID, Boolean makePrimary)
        {
            if (IsLoggedIn && UserClient.CanAddUsersToGroup)
                UserClient.AddUsersToGroup(userIDs, groupID, makePrimary);
        }
        public void EndAddUsersToGroup(IAsyncResult asyncResult)
        { 
            DoEndInvoke("AddUsersToGroup",asyncResult);
        }
        public IAsyncResult BeginRemoveUsersFromGroup(String[] userIDs, String groupID, AsyncCallback callback, Object asyncState)
        { 
            return DoBeginInvoke("RemoveUsersFromGroup",new object[]{userIDs,groupID},callback,asyncState);
        }
        public void RemoveUsersFromGroup(String[] userIDs, String groupID)
        { 
            // An empty or null list is logged and returned on before the login check, so no client
            // call is made. For example, an empty array only writes the info line.
            if (userIDs == null || userIDs.Length == 0)
            {
                LOG.INFO(true, "User list to remove from group is empty", new object[0]);
                return;
            }
            if (IsLoggedIn && UserClient.CanRemoveUsersFromGroup)
                UserClient.RemoveUsersFromGroup(userIDs, groupID);
        }
        public void EndRemoveUsersFromGroup(IAsyncResult asyncResult)
        { 
            DoEndInvoke("RemoveUsersFromGroup",asyncResult);
        }
        public IAsyncResult BeginGetGroups(AsyncCallback callback, Object asyncState)
        { 
            return DoBeginInvoke("GetGroups",new object[]{},callback,asyncState);
        }
        /// <summary>
        /// An RCGroupQuery with no filter set goes to the client. When the query cannot run, an
        /// empty array is returned rather than null, so callers can loop over the result without a
        /// null check.
        /// </summary>
        public RCGroup[] GetGroups()
        { 
            if (IsLoggedIn && UserClient.CanQueryGroups)
            {
                RCGroupQuery query = new RCGroupQuery();
                return UserClient.QueryGroups(query);
            }
            return new RCGroup[]{}; 
        }
        public RCGroup[] EndGetGroups(IAsyncResult asyncResult)
        { 
            return DoEndInvoke("GetGroups",asyncResult) as RCGroup[];
        }
        public IAsyncResult BeginGetGroup(String groupID, AsyncCallback callback, Object asyncState)
        { 
            return DoBeginInvoke("GetGroup",new object[]{groupID},callback,asyncState);
        }

        /// <summary>
        /// ParamCheck runs before the login check, so a null or empty ID is rejected even when
        /// logged out. The first match is returned, or null when none is found or the query cannot
        /// run.
        /// </summary>
        public RCGroup GetGroup(String groupID)
        { 
            ParamCheck.NotNullOrEmpty(groupID);

            if (IsLoggedIn && UserClient.CanQueryGroups)
            {
                RCGroupQuery query = new RCGroupQuery();
                query.GroupIDs = new String[] { groupID };
                RCGroup[] groups = UserClient.QueryGroups(query);
                if (groups.Length > 0) return groups[0];
            }
            return null;
        }
        public RCGroup EndGetGroup(IAsyncResult asyncResult)
        { 
            return DoEndInvoke("GetGroup",asyncResult) as RCGroup;
        }
        public IAsyncResult BeginGetGroupsForUser(String userID, AsyncCallback callback, Object asyncState)
        {
            return DoBeginInvoke("GetGroupsForUser",new object[]{userID},callback,asyncState);
        }
        /// <summary>
        /// The query filters by UserID rather than by group IDs. The result is an empty array when
        /// the query cannot run.
        /// </summary>
        public RCGroup[] GetGroupsForUser(String userID)
        { 
            ParamCheck.NotNullOrEmpty(userID);
            if (IsLoggedIn && UserClient.CanQueryGroups)
            {
                RCGroupQuery query = new RCGroupQuery(); 
                query.UserID = userID;
                return UserClient.QueryGroups(query);
            }
            return new RCGroup[]{ };
        }
        public RCGroup[] EndGetGroupsForUser(IAsyncResult asyncResult)
        { 
            return DoEndInvoke("GetGroupsForUser",asyncResult) as RCGroup[];
        }
        public IAsyncResult BeginGetGroupMembers(String groupID, AsyncCallback callback, Object asyncState)
        {
            return DoBeginInvoke("GetGroupMembers",new object[]{groupID},callback,asyncState);
        }
        /// <summary>
        /// Members are fetched with a user query, so this depends on CanQueryUsers rather than
        /// CanQueryGroups. The result is an empty array when the query cannot run.
        /// </summary>
        public RCUser[] GetGroupMembers(String groupID)
        { 
            ParamCheck.NotNullOrEmpty(groupID);

            if (IsLoggedIn && UserClient.CanQueryUsers)
            {
                RCUserQuery query = new RCUserQuery(groupID, false);
                return UserClient.QueryUsers(query);
            }
            return new RCUser[]{ };
        }
        public RCUser[] EndGetGroupMembers(IAsyncResult asyncResult)
        { 
            return DoEndInvoke("GetGroupMembers",asyncResult) as RCUser[];
        }

        public IAsyncResult BeginGetUser(String userID, AsyncCallback callback, Object asyncState)
        {
            return DoBeginInvoke("GetUser",new object[]{userID},callback,asyncState);
        }
        /// <summary>
        /// The ID is checked before login. The first matching user is returned, or null when none
        /// is found or the query cannot run.
        /// </summary>
        public RCUser GetUser(String userID)
        { 
            ParamCheck.NotNullOrEmpty(userID);
            if (IsLoggedIn && UserClient.CanQueryUsers)
            {
                RCUserQuery query = new RCUserQuery(new String[]{userID});
                RCUser[] users = UserClient.QueryUsers(query);
                if (users.Length > 0) return users[0];
            }
            return null;
        }
        public RCUser EndGetUser(IAsyncResult asyncResult)
        { 
            return DoEndInvoke("GetUser",asyncResult) as RCUser;
        }

        public IAsyncResult BeginSetUserPassword(String userID, String oldPass, String newPass, AsyncCallback callback, Object asyncState)
        { 
            return DoBeginInvoke("SetUserPassword",new object[]{userID,oldPass,newPass},callback,asyncState);
        }
        /// <summary>
        /// AddUser also calls this with a null old password. When not logged in or not permitted,
        /// nothing happens and no error is reported.
        /// </summary>
        public void SetUserPassword(String userID, String oldPass, String newPass)
        { 
            if (IsLoggedIn && UserClient.CanSetUserPassword)
                UserClient.SetUserPassword(userID, oldPass, newPass);
        }
        public void EndSetUserPassword(IAsyncResult asyncResult)
        { 
            DoEndInvoke("SetUserPassword",asyncResult);
        }
        #endregion
        #endregion
    }
}
