using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JaldeMex.CCTV.Client;


namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// Keeps server alarms ordered by LastUpdateUTC, oldest first, with at most one entry per
    /// AlarmID. Handled alarms older than MaximumAge are dropped on a one-minute timer.
    /// </summary>
    public class RCAlarmControl : RCBaseControl
    {
        /// <summary>
        /// Keys for the base class handler store. Each event's add, remove and raise must use the
        /// same key.
        /// </summary>
        private const String AlarmRaisedEvent   = "AlarmRaisedEvent";
        private const String AlarmAckedEvent    = "AlarmAckedEvent";
        private const String AlarmClosedEvent   = "AlarmClosedEvent";

        // One minute
        private const int CleanupInterval = 60000;

        private IContainer      components = null;
        private UniqueAlarmList m_alarmList = new UniqueAlarmList();
        /// <summary>
        /// Only handled alarms are aged out against this, so unhandled alarms stay in the list
        /// however old they get.
        /// </summary>
        private TimeSpan        m_maxAge    = TimeSpan.FromMinutes( 5 );
        /// <summary>
        /// This is the Windows Forms timer, so Tick runs on the UI thread, the same thread
        /// StoreAlarm runs on after marshaling. The list therefore needs no locking.
        /// </summary>
        private Timer           m_cleanupTimer = new Timer();

        /// <summary>
        /// Default constructor
        /// </summary>
        public RCAlarmControl()
            : base()
        {
            InitializeComponent();

            m_cleanupTimer.Interval = CleanupInterval;
            m_cleanupTimer.Tick += OnCleanupTick;
            m_cleanupTimer.Start();
        }

        /// <summary>
        /// Called when our refresh timer ticks away. Garbage collect any older alarms.
        /// </summary>
        private void OnCleanupTick( object sender, EventArgs e )
        {
            // Anything last updated before now minus MaximumAge counts as stale. For example, at
            // 12:10 UTC with a five-minute age the cutoff is 12:05.
            DateTime ageCutoff  = DateTime.UtcNow - MaximumAge;
            int      removeCount  = 0;
            
            // Clean up any handled alarms that are too old
            for ( int i = (this.m_alarmList.Count - 1); i >= 0; --i )
            {
                // The loop walks backwards so that RemoveAt does not shift the indices still to be
                // visited.
                RCAlarm alarm = m_alarmList[i];

                // The status is compared as an exact string, so any other spelling or casing is
                // never removed.
                if ( (alarm.Status == "Handled")  &&
                     (alarm.LastUpdateUTC < ageCutoff)  )
                {
                    m_alarmList.RemoveAt( i );
                    removeCount++;
                }
            }

            // Notify if anything happened
            if ( removeCount > 0 )
            {
                // Listeners are told once per sweep, not once per removed alarm, and only when
                // something was removed.
                OnAlarmsChanged( new EventArgs() );
            }
        }

        /// <summary>
        /// Place the specified alarm in the alarm list. This will ensure we don't have
        /// any duplicates and keep the alarm in the list up to date with the last alarm
        /// received from the server.
        /// </summary>
        private void StoreAlarm( RCAlarm alarm )
        {
            // Remove any alarm with that ID so we are not creating any duplicates
            if ( m_alarmList.Contains( alarm.AlarmID ) )
            {
                // Removing the old copy first means the updated alarm is placed by its new
                // timestamp rather than left at its old position.
                m_alarmList.Remove( alarm.AlarmID );
            }

            // Insert the alarm in the correct place
            int insertPoint = 0;
            // Scanning from the newest end, the first entry not newer than the alarm fixes
            // insertPoint just after it. For example, with times [1,3,5] and an alarm at 4, the
            // scan stops at index 1 and inserts at 2. If no entry qualifies, insertPoint stays 0
            // and the alarm goes first. If only index 0 qualifies, it goes to index 1.
            for ( int i = (m_alarmList.Count - 1); i >= 0; --i )
            {
                // The insertPoint == 0 test keeps the first match found from the end. Ties go
                // after existing entries, so equal timestamps keep their arrival order.
                if ( (alarm.LastUpdateUTC >= m_alarmList[i].LastUpdateUTC) && (insertPoint == 0)  )
                {
                    insertPoint = i+1;
                }
            }

            m_alarmList.Insert( insertPoint, alarm );

            // Notify of a change
            OnAlarmsChanged( new EventArgs() );
        }


        private void PrivOnAlarmRaised( object sender, RCAlarmClientArgs args )
        {
            // Because this event is fired from another thread in the winsock layer, we
            // need to send it back into our main thread for processing.
            if ( this.InvokeRequired )
            {
                // The same handler is posted back onto the UI thread and the worker thread returns
                // at once. Only the marshaled call touches the list.
                this.BeginInvoke( new RCAlarmClientHandler( PrivOnAlarmRaised ), 
                                  new object[] { sender, args } );
                return;
            }

            // Store the alarm
            StoreAlarm( args.Alarm );

            
            // Notify of the new alarm
            OnAlarmRaised( new RCAlarmEventArgs( args.Alarm ) );
        }

        /// <summary>
        /// This is the async callback, so it may run off the UI thread. EndAckAlarm comes first so
        /// that a server failure ends the call before any notification.
        /// </summary>
        private void PrivOnAlarmAcked( IAsyncResult asyncResult )
        {
            if ( this.InvokeRequired )
            {
                this.BeginInvoke( new AsyncCallback( PrivOnAlarmAcked ), new object[] { asyncResult } );
                return;
            }

            try
            {
                AlarmClient.EndAckAlarm( asyncResult );
            }
            catch ( Exception )
            {
                return;
            }

            // AsyncState is either the single ID string or the ID array, depending on which
            // AckAlarm overload started the call.
            String[] alarmIDs = asyncResult.AsyncState as String[];
            if ( alarmIDs == null )
            {
                alarmIDs = new String[1];
                alarmIDs[0] = asyncResult.AsyncState as String;
            }
            
            foreach ( String alarmID in alarmIDs )
            {
                // The alarm is looked up by ID in the local list, and no acked state is written
                // into it here.
                RCAlarm alarm = m_alarmList[alarmID];
                // Issue notification
                OnAlarmAcked( new RCAlarmEventArgs( alarm ) );
            }
        }

        private void PrivOnAlarmClosed( IAsyncResult asyncResult )
        {
            // This mirrors PrivOnAlarmAcked. The state is either one ID or an ID array, and the
            // close is ended before notifying.
            if ( this.InvokeRequired )
            {
                this.BeginInvoke( new AsyncCallback( PrivOnAlarmClosed ), new object[] { asyncResult } );
                return;
            }

            try
            {
                AlarmClient.EndCloseAlarm( asyncResult );
            }
            catch ( Exception )
            {
                return;
            }

            String[] alarmIDs = asyncResult.AsyncState as String[];
            if ( alarmIDs == null )
            {
                alarmIDs = new String[1];
                alarmIDs[0] = asyncResult.AsyncState as String;
            }
            
            foreach ( String alarmID in alarmIDs )
            {
                RCAlarm alarm = m_alarmList[alarmID];
                // Notify observers of this control
                OnAlarmClosed( new RCAlarmEventArgs( alarm ) );
            }
        }


        /// <summary>
        /// Add an event for when an alarm is raised.
        /// </summary>
        [Category( "PelviVel" )]
        [Browsable( true )]
        public event RCAlarmEventHandler AlarmRaised
        {
            add{ base.AddHandler(AlarmRaisedEvent, value); }
            remove { base.RemoveHandler(AlarmRaisedEvent, value); }
        }

        /// <summary>
        /// Add an event for when an alarm is acknowledged.
        /// </summary>
        [Browsable( true )]
        [Category( "PelviVel" )]
        public event RCAlarmEventHandler AlarmAcked
        {
            add { base.AddHandler(AlarmAckedEvent, value); }
            remove { base.RemoveHandler(AlarmAckedEvent, value); }
        }

        /// <summary>
        /// Add an event for when an alarm is closed.
        /// </summary>
        [Category( "PelviVel" )]
        [Browsable( true )]
        public event RCAlarmEventHandler AlarmClosed
        {
            add { base.AddHandler(AlarmClosedEvent, value); }
            remove { base.RemoveHandler(AlarmClosedEvent, value); }
        }


        /// <summary>
        /// Read-only access to the alarm client object
        /// </summary>
        [Browsable( false )]
        protected RCAlarmClient AlarmClient
        {
            // This may be null, for example before the service is available. Callers such as
            // OnLoggedIn check for that, but AckAlarm and CloseAlarm do not.
            get { return GetServiceClient( typeof( IRCAlarmManager ) ) as RCAlarmClient;  }
        }
        

        /// <summary>
        /// Get all alarms stored in this class. This does not include any alarms that
        /// may have become too old.
        /// </summary>
        [Browsable( false )]
        [Category( "PelviVel" )]
        protected RCAlarm[] Alarms
        {
            get
            {
                RCAlarm[] alarms = new RCAlarm[m_alarmList.Count];
                // The list is copied so callers cannot change the stored list through the returned
                // array.
                m_alarmList.CopyTo( alarms, 0 );
                return alarms;
            }
        }

        /// <summary>
        /// The maximum amount of time that this control will remember an alarm.
        /// </summary>
        [Category( "PelviVel" )]
        [Browsable( true )]
        protected TimeSpan MaximumAge
        {
            get { return m_maxAge; }
            set { m_maxAge = value; }
        }


        protected override void ListRequiredServices(TypeList list)
        {
            // This declares the alarm manager as a needed service so that GetServiceClient can
            // supply AlarmClient.
            list.Add(typeof(IRCAlarmManager));
            base.ListRequiredServices (list);
        }


        /// <summary>
        /// Extend the logged-in behavior for this node core. This particular version
        /// will register for alarms.
        /// </summary>
        protected override void OnLoggedIn(System.EventArgs e)
        {
            // Watch for new alarms
            if ( this.AlarmClient != null )
            {
                // The subscription is added on every login and removed on logout, so login and
                // logout must stay paired to avoid duplicate handlers.
                this.AlarmClient.AlarmRaised += PrivOnAlarmRaised;
            }

            base.OnLoggedIn (e);
        }

        /// <summary>
        /// Extend the logged-out behavior for this node core. This particular version
        /// will un-register for alarms.
        /// </summary>
        protected override void OnLoggedOut(System.EventArgs e)
        {
            // Stop watching for new alarms
            if ( this.AlarmClient != null )
            {
                this.AlarmClient.AlarmRaised -= PrivOnAlarmRaised;
            }

            base.OnLoggedOut (e);
        }

        /// <summary>
        /// Perform clean-up for this object. Override this to perform clean up of your own resources.
        /// </summary>
        /// <param name="disposing">True if this method was called by the Dispose() method, false for by the finalizer.</param>
        protected override void Dispose(bool disposing)
        {
            // Clean up anything that derived classes would never think about here
            if ( disposing )
            {
                // Stop our timer
                if ( m_cleanupTimer != null )
                {
                    m_cleanupTimer.Stop();
                    m_cleanupTimer.Dispose();
                    // Clearing the field guards against a second Dispose stopping an already
                    // disposed timer.
                    m_cleanupTimer = null;
                }

                // Stop watching for new alarms
                if ( this.AlarmClient != null )
                {
                    // Unsubscribing keeps the client from calling back into a disposed control.
                    this.AlarmClient.AlarmRaised -= PrivOnAlarmRaised;
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }
            // Then let the base class do it's thing
            base.Dispose(disposing);
        }


        /// <summary>
        /// Acknowledge the specified alarm.
        /// </summary>
        /// <param name="alarm">Alarm to acknowledge.</param>
        /// <param name="userData">Meta-data about this acknowledgment to store in the server.</param>
        protected void AckAlarm( RCAlarm alarm, String userData )
        {
            // The alarm ID is passed as the async state so the callback can find which alarm was
            // acked.
            this.AlarmClient.BeginAckAlarm(alarm.AlarmID, userData, PrivOnAlarmAcked, alarm.AlarmID);
        }

        /// <summary>
        /// Acknowledge the specified alarms.
        /// </summary>
        /// <param name="alarm">Alarms to acknowledge.</param>
        /// <param name="userData">Meta-data about this acknowledgment to store in the server.</param>
        protected void AckAlarm( String[] alarmIDs, String userData )
        {
            this.AlarmClient.BeginAckAlarm(alarmIDs, userData, PrivOnAlarmAcked, alarmIDs);
        }
    
        /// <summary>
        /// Close the specified alarm.
        /// </summary>
        /// <param name="alarm">Alarm to close.</param>
        /// <param name="userData">Meta-data about this acknowledgment to store in the server.</param>
        protected void CloseAlarm( RCAlarm alarm, String userData )
        {
            this.AlarmClient.BeginCloseAlarm(alarm.AlarmID, userData, PrivOnAlarmClosed, alarm.AlarmID);
        }

        /// <summary>
        /// Close the specified alarms.
        /// </summary>
        /// <param name="alarm">Alarms to close.</param>
        /// <param name="userData">Meta-data about this acknowledgment to store in the server.</param>
        protected void CloseAlarm( String[] alarmIDs, String userData )
        {
            this.AlarmClient.BeginCloseAlarm(alarmIDs, userData, PrivOnAlarmClosed, alarmIDs);
        }
        /// <summary>
        /// This event is called asynchronously when an alarm is raised.
        /// </summary>
        protected virtual void OnAlarmRaised( RCAlarmEventArgs args )
        {
            // Raising goes through the base class, which looks up handlers by key.
            CallEventAsync( AlarmRaisedEvent, args );
        }

        /// <summary>
        /// This event is called asynchronously when an alarm is acked.
        /// </summary>
        protected virtual void OnAlarmAcked( RCAlarmEventArgs args )
        {
            CallEventAsync( AlarmAckedEvent, args );
        }

        /// <summary>
        /// This event is called asynchronously when an alarm is closed.
        /// </summary>
        protected virtual void OnAlarmClosed( RCAlarmEventArgs args )
        {
            CallEventAsync( AlarmClosedEvent, args );
        }

        /// <summary>
        /// This event is called whenever any change occurs to alarms list.
        /// </summary>
        protected virtual void OnAlarmsChanged( EventArgs e )
        {
        }

        /// <summary>
        /// Removes an alarm from the alarm list.
        /// </summary>
        protected void RemoveAlarm( RCAlarm alarm )
        {
            // Removal here is by instance, while StoreAlarm deduplicates by AlarmID.
            if ( m_alarmList.Contains( alarm ) )
            {
                m_alarmList.Remove( alarm );
                OnAlarmsChanged( new EventArgs() );
            }
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager( typeof( RCAlarmControl ) );
            this.SuspendLayout();
            resources.ApplyResources( this, "$this" );
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "RCAlarmControl";
            this.ResumeLayout( false );
        }
    }
}
