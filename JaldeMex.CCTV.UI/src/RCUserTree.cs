/*
 * Shows users grouped under one root node, filled by a chain of asynchronous requests. RefreshTree
 * clears the tree and requests all groups. Each group reply adds a group node and requests that
 * group's members, whose reply adds user nodes and caches each RCUser in m_users. A node's Name
 * holds its group or user ID, so Nodes.Find locates existing nodes. Group nodes carry their
 * RCGroup in Tag while user nodes carry nothing, which is why SelectedUser reads the cache.
 * Notifications from the base class update the tree incrementally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using JaldeMex.CCTV.UI.Properties;

namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// Allows the user to select or find a User.
    /// 
    /// The RCUserTree control will display all available Users in the system allowing the user
    /// to browse the Users.
    /// </summary>
    public class RCUserTree : RCUserControl
    {
        #region Fields
        
        /// <summary>
        /// The single top-level node. Group nodes are its direct children, and every lookup by ID
        /// searches only one level deep.
        /// </summary>
        private TreeNode           m_rootNode;
        /// <summary>
        /// Cache of users keyed by UserID, filled from member and single-user replies; SelectedUser
        /// and OnGroupMembersChanged read it.
        /// </summary>
        private UserTable          m_users = new UserTable();
        /// <summary>
        /// The value -1 holds until GroupIcon or UserIcon is set; each node copies the index when
        /// it is created.
        /// </summary>
        private int                m_groupIconIndex = -1;
        private int                m_userIconIndex = -1;

        #endregion

        #region Construction
        
        public RCUserTree()
        {
            InitializeComponent();

            // create the root note for the tree
            m_rootNode = new TreeNode("Groups ");
            // The root node is created once and kept; RefreshTree clears only its children, so its
            // text and icon survive a refresh.
            m_treeView.Nodes.Add(m_rootNode);
        }

        #endregion

        #region Internal methods
        
        /// <summary>
        /// This adds or reuses the group node, then requests the members with that node as async
        /// state, so OnGotGroupMembers knows where to put them.
        /// </summary>
        private void AddGroupAndUserNodes(TreeNode parent, RCGroup group)
        {
            TreeNode groupNode = AddGroupNode(parent, group);
            BeginGetGroupMembers(group.GroupID, new AsyncCallback(OnGotGroupMembers), groupNode); 
        }

        private TreeNode AddGroupNode(TreeNode parent,  RCGroup group)
        {
            // Find with searchAllChildren false looks for the group ID among the parent's direct
            // children only. An existing node just gets the new RCGroup in its Tag, while its text
            // and icon stay as they were.
            TreeNode[] nodes = parent.Nodes.Find(group.GroupID, false);
            if (nodes.Length == 0) 
            {
                TreeNode groupNode = new TreeNode();
                groupNode.Text      = FormatGroupName(group);
                groupNode.Name      = group.GroupID;
                groupNode.Tag       = group;
                groupNode.ImageIndex= m_groupIconIndex;
                groupNode.SelectedImageIndex = m_groupIconIndex;

                parent.Nodes.Add(groupNode);
                return groupNode;
            }
            else 
            {
                nodes[0].Tag = group;
                return nodes[0];
            }
        }

        private TreeNode AddUserNode(TreeNode parent, RCUser user)
        {
            // A user already under this parent is returned unchanged, so adding a member twice
            // gives one node. User nodes get no Tag.
            TreeNode[] nodes = parent.Nodes.Find(user.UserID, false);
            if (nodes.Length == 0) 
            {
                TreeNode userNode = new TreeNode();
                userNode.Text      = FormatUserName(user);
                userNode.Name      = user.UserID;
                userNode.ImageIndex= m_userIconIndex;
                userNode.SelectedImageIndex = m_userIconIndex;

                parent.Nodes.Add(userNode);
                return userNode;
            }
            return nodes[0];
        }

        /// <summary>
        /// Callbacks receive their parent TreeNode through AsyncState. Here each returned group
        /// triggers its own member request, so a refresh with n groups sends n further requests.
        /// </summary>
        private void OnGotGroups(IAsyncResult asyncResult)
        {
            try 
            {
                RCGroup[] groups = EndGetGroups(asyncResult);
                TreeNode parentNode = asyncResult.AsyncState as TreeNode;

                foreach (RCGroup group in groups)
                {
                    AddGroupAndUserNodes(parentNode, group);
                }            
            }
            catch (Exception x)
            {
                HandleException(x);
            }
        }

        /// <summary>
        /// Reply to the lookup that OnGroupMembersChanged starts for an unknown group; the group's
        /// members are then fetched as in a full refresh.
        /// </summary>
        private void OnGotGroup(IAsyncResult asyncResult)
        {
            try 
            {
                RCGroup group = EndGetGroup(asyncResult);
                TreeNode parentNode = asyncResult.AsyncState as TreeNode;
                
                AddGroupAndUserNodes(parentNode, group);
            }
            catch (Exception x)
            {
                HandleException(x);
            }
        }

        /// <summary>
        /// Reply to a lookup for a member not yet cached. The node goes under the group passed as
        /// state, and the user is cached for later changes.
        /// </summary>
        private void OnGotUser(IAsyncResult asyncResult)
        {
            try 
            {
                RCUser user = EndGetUser(asyncResult);
                TreeNode parentNode = asyncResult.AsyncState as TreeNode;

                AddUserNode(parentNode, user);
                m_users[user.UserID] = user;
            }
            catch (Exception x)
            {
                HandleException(x);
            }
        }

        /// <summary>
        /// Each member gets a node under its group and an entry in m_users. A user in several
        /// groups gets one node per group but one cache entry, the last one received.
        /// </summary>
        private void OnGotGroupMembers(IAsyncResult asyncResult)
        {
            try 
            {
                RCUser[] users = EndGetGroupMembers(asyncResult);
                TreeNode parentNode = asyncResult.AsyncState as TreeNode;

                foreach (RCUser user in users)
                {
                    AddUserNode(parentNode, user);
                    m_users[user.UserID] = user;
                }
            }
            catch (Exception x)
            {
                HandleException(x);
            }
        }

        private void OnTreeItemDrag(object sender, ItemDragEventArgs e)
        {
        }

        private void OnDragDrop(object sender, DragEventArgs e)
        {
        }

        private void OnDragEnter(object sender, DragEventArgs e)
        {
        }

        private void OnDragLeave(object sender, EventArgs e)
        {
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the currently selected Group, if any.
        /// </summary>
        [Browsable(false)]
        public RCGroup SelectedGroup
        {
            // A selected node counts as a group only when its Tag is an RCGroup; the root and user
            // nodes yield null.
            get { return m_treeView.SelectedNode == null ? null : m_treeView.SelectedNode.Tag as RCGroup; }
        }


        /// <summary>
        /// Gets the currently selected User, if any.
        /// </summary>
        [Browsable(false)]
        public RCUser SelectedUser
        {
            get 
            {
                // Group nodes are excluded first. Any other selected node is looked up by Name in
                // the cache, so a node whose user is no longer cached yields null.
                if (SelectedGroup != null)
                    return null;

                TreeNode node = m_treeView.SelectedNode;
                if (node != null && m_users.ContainsKey(node.Name))
                    return m_users[node.Name];

                return null;
            }
        }

        /// <summary>
        /// The Root Name of the tree.
        /// </summary>
        [Browsable(true)]
        [DefaultValue("Groups")]
        [Localizable(true)]
        [Category("Appearance")]
        public string RootName
        {
            get 
            { 
                return m_rootNode.Text; 
            }
            set 
            { 
                // Only the root node's text changes, and it persists because RefreshTree keeps the
                // root node.
                m_rootNode.Text = value;
            }
        }

        /// <summary>
        /// The List of Icons used by the control.
        /// </summary>
        [Editor("System.Windows.Forms.Design.ImageListEditor", typeof(System.Drawing.Design.UITypeEditor))]
        [TypeConverter("System.Windows.Forms.Design.ImageListEditor")]
        [Browsable(true)]
        [Category("Icons")]
        public ImageList ImageList
        {
            get
            {
                return m_treeView.ImageList;
            }
            set
            {
                // The indexes in RootIcon, GroupIcon and UserIcon refer into this list.
                m_treeView.ImageList = value;
            }
        }


        /// <summary>
        /// The Image index for the Root Tree node.
        /// </summary>
        [Browsable(true)]
        [Category("Icons")]
        [Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(System.Drawing.Design.UITypeEditor))]
        [DefaultValue(-1)]
        [TypeConverter(typeof(ImageIndexConverter))]
        public int RootIcon
        {
            get 
            { 
                return m_rootNode.ImageIndex; 
            }
            set 
            { 
                // The selected and unselected images use the same index, so the root's icon does
                // not change when it is selected.
                m_rootNode.ImageIndex = value;
                m_rootNode.SelectedImageIndex = value;
            }
        }


        /// <summary>
        /// The Image index for the Group nodes.
        /// </summary>
        [Browsable(true)]
        [Category("Icons")]
        [Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(System.Drawing.Design.UITypeEditor))]
        [DefaultValue(-1)]
        [TypeConverter(typeof(ImageIndexConverter))]
        public int GroupIcon
        {
            get 
            { 
                return m_groupIconIndex; 
            }
            set 
            { 
                // This applies only to group nodes created afterwards. Existing nodes keep their
                // index until RefreshTree rebuilds them; UserIcon works the same way.
                m_groupIconIndex = value;
            }
        }


        /// <summary>
        /// The Image index for the User nodes.
        /// </summary>
        [Browsable(true)]
        [Category("Icons")]
        [Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(System.Drawing.Design.UITypeEditor))]
        [DefaultValue(-1)]
        [TypeConverter(typeof(ImageIndexConverter))]
        public int UserIcon
        {
            get 
            { 
                return m_userIconIndex; 
            }
            set 
            { 
                m_userIconIndex = value;
            }
        }


        #endregion

        #region Methods

        /// <summary>
        /// Refreshes the content of the tree by retrieving all Groups and Users.
        /// </summary>
        public void RefreshTree()
        {
            // The children and the cache are cleared before the request, so the tree stays empty
            // until OnGotGroups fills it from the root node passed as state.
            m_rootNode.Nodes.Clear();
            m_users.Clear();
            BeginGetGroups(new AsyncCallback(OnGotGroups), m_rootNode);
        }

        #endregion

        #region Overridable event handlers

        protected string FormatGroupName(RCGroup group)
        {
            return group.GroupName;
        }

        protected string FormatUserName(RCUser user)
        {
            // The resource pattern receives Username as argument 0 and FullName as argument 1.
            return string.Format(Resources.UserTreeUsernameFullnamePattern, user.Username, user.FullName);
        }

        protected override void OnGroupAdded(RCUserEventArgs args)
        {
            // A new group is added under the root, and its members are requested at once.
            AddGroupAndUserNodes(m_rootNode, args.Group);
            base.OnGroupAdded (args);
        }

        protected override void OnGroupDeleted(RCUserEventArgs args)
        {TreeNode[] nodeList = m_rootNode.Nodes.Find(args.GroupIDs[0], false);
            // Only GroupIDs[0] is handled, searched among the root's direct children, and an
            // unknown ID removes nothing. That group's users stay in m_users.
            if (nodeList.Length > 0)
                nodeList[0].Remove();

            base.OnGroupDeleted(args);
        }

        protected override void OnUserAdded(RCUserEventArgs args)
        {
            // No node is added here; users enter the tree only as members of a group.
            base.OnUserAdded (args);
        }

        protected override void OnUserDeleted(RCUserEventArgs args)
        {
            // The cache entry is removed, and so are the user's nodes under every group.
            m_users.Remove(args.UserIDs[0]);
            // Find searches each group's direct children, which is where user nodes are placed.
            foreach (TreeNode groupNode in m_rootNode.Nodes)
                foreach (TreeNode userNode in groupNode.Nodes.Find(args.UserIDs[0], false))
                    userNode.Remove();
            base.OnUserDeleted (args);
        }

        protected override void OnGroupMembersChanged(RCUserEventArgs args)
        {
            // args.UserIDs is treated as the group's complete new member list, and only
            // GroupIDs[0] is used. For example, with nodes u1 and u2 and UserIDs u2 and u3: u1 is
            // removed, u2 is kept, and u3 is added from m_users or fetched with BeginGetUser.
            string groupID = args.GroupIDs[0];
            TreeNode[] nodeList = m_rootNode.Nodes.Find(groupID, false);
            if (nodeList.Length == 0)
            {
                // the group was not found, retrive it first
                BeginGetGroup(groupID, new AsyncCallback(OnGotGroup), m_rootNode);
            }
            else
            {
                // The removal loop runs backwards, so removing a node does not shift the indexes
                // still to be visited.
                TreeNode parentNode = nodeList[0];
                
                // remove user nodes that are no longer there
                for (int i = parentNode.Nodes.Count - 1; i >= 0; i--)
                {
                    TreeNode userNode = parentNode.Nodes[i];
                    bool userFound = false;

                    // search this user in the community user list
                    foreach (string userID in args.UserIDs)
                    {
                        if (userNode.Name == userID)
                        {
                            userFound = true;
                            break;
                        }
                    }

                    if (!userFound) 
                    {
                        userNode.Remove();
                        continue;
                    }
                }

                // now add users that are not there
                foreach (string userID in args.UserIDs)
                {
                    if (m_users.ContainsKey(userID))
                    {
                        // Cached users are added directly, and AddUserNode leaves an existing node
                        // alone, so members already shown are not duplicated.
                        AddUserNode(parentNode, m_users[userID]);
                        continue;
                    }

                    // the user was not found, retrieve it first
                    BeginGetUser(userID, new AsyncCallback(OnGotUser), parentNode);
                }
            }

            base.OnGroupMembersChanged (args);
        }

        protected override void OnError(RCErrorEventArgs args)
        {
            // ensure the tree always resumes drawing operation
            m_treeView.ResumeLayout();
            base.OnError (args);
        }

        protected override void OnLoggedIn(EventArgs e)
        {
            // Base handling runs first, then the whole tree is reloaded on every login.
            base.OnLoggedIn (e);
            RefreshTree();
        }

        #endregion

        #region IDisposable Members
        
        protected override void Dispose( bool disposing )
        {
            // The finally makes base.Dispose run even if disposing the components throws.
            try
            {
                if( disposing && components != null)
                    components.Dispose();
            }
            finally
            {
                base.Dispose( disposing );
            }
        }


        #endregion

        #region InitializeComponent - Auto generated  Do not change code below

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TreeView m_treeView;

        /// <summary>
        /// The designer makes the tree fill the control and wires its drag events to the handlers
        /// above.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCUserTree));
            this.m_treeView = new System.Windows.Forms.TreeView();
            this.SuspendLayout();
            // 
            // m_treeView
            // 
            this.m_treeView.AllowDrop = true;
            resources.ApplyResources(this.m_treeView, "m_treeView");
            this.m_treeView.Name = "m_treeView";
            this.m_treeView.DragLeave += new System.EventHandler(this.OnDragLeave);
            this.m_treeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
            this.m_treeView.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
            this.m_treeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.OnTreeItemDrag);
            this.m_treeView.DragOver += new System.Windows.Forms.DragEventHandler(this.OnDragOver);
            // 
            // RCUserTree
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_treeView);
            this.Name = "RCUserTree";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
