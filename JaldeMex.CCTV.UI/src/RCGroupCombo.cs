using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;


namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// Shows the current select group and group list. If the group list is changed 
    /// (selected) by the user, then the appropriate event is called.
    /// </summary>
    public partial class RCGroupCombo : RCUserControl
    {
        #region Member Variables

        /// <summary>
        /// Set while the list is rebuilt from code so that OnSelectedItem does not raise
        /// GroupSelected for changes the user did not make.
        /// </summary>
        private bool m_updating;		// We have events associated with changes to the Text property
        // if we set SelectedItem then the events occur which we
        // should not see if the change is caused by an update from
        // out side. This flag tells us if its a user change.
        #endregion

        #region UI Controls, Constructors and Dispose method

        public RCGroupCombo()
        {

            InitializeComponent();

        }

        // This event is raised by this UI element
        // when the selected group changes.
        private const string GroupSelectedEvent = "GroupSelected";


        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ComboBox m_combo;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {

            if ( disposing && ( components != null ) )
            {

                components.Dispose();

            }

            base.Dispose( disposing );

        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( RCGroupCombo ) );
            this.m_combo = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // m_combo
            // 
            this.m_combo.DisplayMember = "GroupName";
            resources.ApplyResources( this.m_combo, "m_combo" );
            this.m_combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_combo.FormattingEnabled = true;
            this.m_combo.Name = "m_combo";
            this.m_combo.SelectedIndexChanged += new System.EventHandler( this.OnSelectedItem );
            // 
            // RCGroupCombo
            // 
            resources.ApplyResources( this, "$this" );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.m_combo );
            this.Name = "RCGroupCombo";
            this.GroupModified += new RCUserEventHandler( this.OnGroupModified );
            this.ResumeLayout( false );

        }
        #endregion

        /// <summary>
        /// The callback can arrive on a worker thread; it is re-posted to the UI thread before any
        /// control is touched, and the worker pass returns at once.
        /// </summary>
        private void OnGroupsListed( IAsyncResult asyncResult )
        {
            // typically happens after we've done refresh below
            if ( InvokeRequired )
            {

                BeginInvoke( new AsyncCallback( this.OnGroupsListed ), new object[] { asyncResult } );
                return;
            }

            try
            {
                // remember the old group
                string oldGroupID = null;

                if ( this.SelectedGroup != null )
                {

                    // The ID is kept rather than the object because the list is refilled with new
                    // RCGroup instances and matched again by GroupID.
                    oldGroupID = this.SelectedGroup.GroupID;

                }

                // initiate change
                m_combo.SuspendLayout();
                // Clear, AddRange and restoring the selection all change SelectedIndex, so the
                // flag must be up before the first of them.
                m_updating = true;

                try
                {

                    // group list has been retrieved,
                    // populate this combo
                    m_combo.Items.Clear();
                    m_combo.Items.AddRange( this.EndGetGroups( asyncResult ) );

                    // restore the previous group
                    foreach ( RCGroup grp in m_combo.Items )
                    {

                        if ( grp.GroupID == oldGroupID )
                        {

                            m_combo.SelectedItem = grp;
                            break;
                        }
                    }
                }
                finally
                {

                    // Reset in finally so that a failed EndGetGroups does not leave user
                    // selections silenced.
                    m_updating = false;
                    m_combo.ResumeLayout();
                }
                this.UseWaitCursor = false;
                this.Enabled = true;
                // One event per refresh, and only when the selection really changed; e.g. if the
                // old group was deleted, the ID goes from a value to null and the event fires.
                if ( oldGroupID != this.SelectedGroupID ) this.CallEventAsync( GroupSelectedEvent );
            }
            catch ( Exception ex )
            {

                // Undoes the busy state set by RefreshGroupList, which otherwise stays on when the
                // fetch fails.
                this.UseWaitCursor = false;
                this.Enabled = true;
                HandleException( ex );
            }

        }

        /// <summary>
        /// Raises the group selected event when the user changes the selection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectedItem( object sender, EventArgs e )
        {

            if ( !m_updating )
            {

                this.CallEventAsync( GroupSelectedEvent );

            }
            else
            {

                LOG.DEBUG( false, "Not firing selected event as we're updating" );

            }

        }

        protected override void OnGroupAdded( RCUserEventArgs args )
        {

            this.RefreshGroupList();
            base.OnGroupAdded( args );

        }

        protected override void OnGroupDeleted( RCUserEventArgs args )
        {

            this.RefreshGroupList();
            base.OnGroupDeleted( args );

        }

        protected override void OnLoggedIn( EventArgs e )
        {

            this.RefreshGroupList();
            base.OnLoggedIn( e );

        }

        private void OnGroupModified( object sender, RCUserEventArgs args )
        {

            this.RefreshGroupList();

        }

        protected void RefreshGroupList()
        {

            // The control stays disabled until OnGroupsListed runs, which re-enables it on both
            // success and failure.
            this.UseWaitCursor = true;
            this.Enabled = false;

            try
            {

                // OnGroupsListed is the only place the list is filled.
                this.BeginGetGroups( new AsyncCallback( OnGroupsListed ), null );
            }
            catch ( Exception ex )
            {

                // A synchronous failure means no callback will come, so the busy state is undone
                // here.
                this.Enabled = true;
                this.UseWaitCursor = false;
                this.HandleException( ex );

            }

        }

        public void BeginDeleteSelectedGroup( AsyncCallback callback, object state )
        {

            // With no selection an empty ID is passed on rather than null.
            string group = this.SelectedGroup == null ? "" : this.SelectedGroup.GroupID;
            this.BeginDeleteGroup( group, callback, state );

        }

        public void EndDeleteSelectedGroup( IAsyncResult asyncResult )
        {

            this.EndDeleteGroup( asyncResult );

        }

        /// <summary>
        /// Raised when the selected group changes.
        /// </summary>
        public event EventHandler GroupSelected
        {

            add
            {

                this.AddHandler( GroupSelectedEvent, value );

            }

            remove
            {

                this.RemoveHandler( GroupSelectedEvent, value );

            }

        }

        /// <summary>
        /// The ID of the currently selected group in the combo
        /// </summary>
        [Browsable( false )]
        [DefaultValue( null )]
        public string SelectedGroupID
        {

            get
            {

                if ( this.SelectedGroup == null ) return null;
                return this.SelectedGroup.GroupID;

            }

            // An ID not present in the list leaves the current selection unchanged. Setting
            // SelectedItem here raises GroupSelected because m_updating is false.
            set
            {

                if ( value == null )
                {

                    m_combo.SelectedItem = null;

                }
                else
                {

                    foreach ( RCGroup grp in m_combo.Items )
                    {

                        if ( grp.GroupID == value )
                        {

                            m_combo.SelectedItem = grp;
                            break;

                        }

                    }
                }
            }
        }

        /// <summary>
        /// the currently selected group in the combo.
        /// </summary>
        public RCGroup SelectedGroup
        {

            get
            {

                return m_combo.SelectedItem as RCGroup;

            }

            set
            {

                if ( value == null )
                {

                    m_combo.SelectedItem = null;

                }
                else
                {

                    // Matching by GroupID selects the combo's own instance, so an equal group
                    // built elsewhere still works.
                    foreach ( RCGroup grp in m_combo.Items )
                    {

                        if ( grp.GroupID == value.GroupID )
                        {

                            m_combo.SelectedItem = grp;
                            return;

                        }

                    }
                }
            }
        }
    }
}
