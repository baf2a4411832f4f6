using System;
using System.Windows.Forms;
using System.Collections.Generic;

using JaldeMex.CCTV;

namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// provide functionality to user, to schedule backup task, its config
    /// RecordingPartition and schedule
    /// </summary>
    public partial class NVRBackupConfigDlg : Form
    {
        #region Member Variables

        /// <summary>
        /// Assigned only by the NVRServiceProxy setter, which rejects null.
        /// </summary>
        private IRCNetServiceProxy m_proxy;
        private string m_strDeviceID;
        #endregion

        #region Constructor and Form IO

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="parts"> recording partition list</param>
        /// <param name="NVRProxy"> NVR service proxy</param>
        /// <param name="strDeviceID"> device id</param>
        public NVRBackupConfigDlg(RCRecPartition[] parts, IRCNetServiceProxy NVRProxy, string strDeviceID)
        {
            // standard windows form calls
            InitializeComponent();

            // set identifiers
            Partitions = parts;
            // Partitions must be set first: this setter selects the existing job's partition from
            // the combo items, which would still be empty otherwise.
            NVRServiceProxy = NVRProxy;
            m_strDeviceID = strDeviceID;
        } //end constructor

        /// <summary>
        /// sets to initialize service proxy context to configure
        /// backup details
        /// </summary>
        public IRCNetServiceProxy NVRServiceProxy
        {

            set
            {
                if ( value != null )
                {

                    m_proxy = value;
                    //see if there is a backup job alreay scheduled
                    //if so, change the current entries to reflect it
                    //get schedule entries for all existing backup jobs
                    RCDevScheduleInfo[] schedules = m_proxy.Execute( Cmds.ListBackupJobs, null ) as RCDevScheduleInfo[];

                    // is there schedule
                    if ( schedules != null && schedules.Length > 0 )
                    {

                        // Only the first listed job is mirrored into the controls, even if the
                        // device reports several.
                        RCSchedule.Period[] period = schedules[0].Schedule.Schedule.Periods;
                        //get the list of days

                        if ( period != null && period.Length > 0 )
                        {

                            // Only the time of day is used; OnOKClick reads back just TimeOfDay,
                            // so the date part never reaches the device.
                            m_dtTime.Value = new System.DateTime( 1753, 1, 1, period[ 0 ].StartOffset.Hours, period[ 0 ].StartOffset.Minutes, 0 );

                            foreach ( RCSchedule.Period p in period )
                            {
                                if ( p.StartOffset.Days > m_listDays.Items.Count )
                                {

                                    throw new ArgumentOutOfRangeException( "rcshedule.period.startoffset.days", "there are only 7 days in the week" );

                                }

                                // The whole-day part of the offset is the day index in m_listDays;
                                // e.g. an offset of 2.14:30 checks the third item.
                                m_listDays.SetItemChecked( p.StartOffset.Days, true );

                            }

                        }

                        //get the recording partition index
                        RCRecGroup dstGroup = schedules[ 0 ].Schedule.Group;

                        foreach ( RCRecPartition part in m_cbPartitions.Items )
                        {

                            // Jobs and partitions are matched by their display text, not by ID.
                            if ( dstGroup != null && dstGroup.ToString() == part.ToString() )
                            {

                                m_cbPartitions.SelectedItem = part;
                                break;

                            }

                        }
                    }
                    //end backup schedules
                }
                else
                {

                    throw new ArgumentNullException( "NVRServiceProxy" );

                }
            }
        }

        /// <summary>
        /// RecordingPartition list will be populated into application combo box
        /// </summary>
        public RCRecPartition[] Partitions
        {
            set
            {
                // is it Valid
                if ( value != null )
                {

                    m_cbPartitions.Text = string.Empty;

                    m_cbPartitions.DisplayMember = "ToString()";
                    m_cbPartitions.ValueMember = "PartitionID";

                    m_cbPartitions.DataSource = value;

                }
                else
                {

                    throw new ArgumentNullException( "Partitions" );

                }
            }
        }

        #endregion

        #region Cmds
        // Constant values for Command execution
        private class Cmds
        {

            public const string ScheduleBackupJob = "ScheduleBackupJob";
            public const string DeleteBackupJob = "DeleteBackupJob";
            public const string ListBackupJobs = "ListBackupJobs";
            public const string GetBackupJobProgress = "GetBackupJobProgress";

        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// OnOKClick Event which will occur when User clicks the OK Button
        /// This will return MessageBox if there is an existing backup job to prompt
        /// the user whether to cancel the existing backup job or not. This will also 
        /// send prompt User to confirm deleting the existing backup job
        /// </summary>
        /// <param name="sender">The object that fires an event</param>
        /// <param name="e">An argument that contains the event data</param>
        private void OnOKClick( object sender, EventArgs e )
        {

            // The device is queried again rather than reusing what the proxy setter read, so the
            // prompts reflect jobs as they are now.
            RCDevScheduleInfo[] schedules = m_proxy.Execute( Cmds.ListBackupJobs, null ) as RCDevScheduleInfo[];

            // is there schedule
            if ( schedules != null && schedules.Length > 0 )
            {

                foreach ( RCDevScheduleInfo info in schedules )
                {

                    // A job with progress is running and needs a stop confirmation; an idle job
                    // only needs a delete confirmation.
                    if ( info.Schedule.BackupProgress != null )
                    {

                        DialogResult res = MessageBox.Show( this, Properties.Resources.BackupDlgConfirmStopMsg,
                            Properties.Resources.BackupDlgConfirmStopCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question );

                        if ( DialogResult.Yes == res )
                        {

                            // Yes to stopping a running job ends the prompts, so jobs after it are
                            // deleted below without being asked about.
                            break;

                        }
                        else
                        {

                            // no canceling the job so do nothing
                            return;

                        }
                    }
                    else
                    {

                        // confirm the deletion of backup job
                        DialogResult res = MessageBox.Show( this, Properties.Resources.BackupDlgConfirmDeleteBackupMsg,
                            Properties.Resources.BackupDlgConfirmDeleteBackupCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question );
                        // was the result No?
                        if ( DialogResult.No == res )
                        {

                            // No to either prompt returns before anything is deleted, so all
                            // existing jobs stay as they were.
                            return;

                        }
                    }
                }

                //delete existing backup jobs
                foreach ( RCDevScheduleInfo info in schedules )
                {

                    // Every listed job is deleted before the new one is built, so at most one
                    // backup job remains afterwards.
                    m_proxy.Execute( Cmds.DeleteBackupJob, info.ScheduleID );

                }

            }
            //end backup schedules

            //at this point we can add a new schedule
            List< RCSchedule.Period > newSchedule = new List< RCSchedule.Period >();
            //get the list of days


            foreach ( int i in m_listDays.CheckedIndices )
            {

                // Each checked day becomes a one-minute period starting at that day's index plus
                // the chosen time; e.g. index 2 at 14:30 gives a start offset of 2.14:30:00.
                newSchedule.Add( new RCSchedule.Period( TimeSpan.FromDays( i ) + m_dtTime.Value.TimeOfDay, TimeSpan.FromMinutes( 1 ) ) );

            }

            // no backup is desired
            if ( newSchedule.Count == 0 )
            {

                // Existing jobs have already been deleted by now, so unchecking every day clears
                // the backup schedule.
                Close();
                return ;

            }


            // The schedule has no start or end date; it repeats from DateTime.MinValue to
            // DateTime.MaxValue.
            RCSchedule rcschedule = new RCSchedule( DateTime.MinValue, DateTime.MaxValue, newSchedule.ToArray() );

            // create Backup schdule
            RCRecPartition part = m_cbPartitions.SelectedItem as RCRecPartition;
            RCDevSchedule devSchedule = new RCDevSchedule( rcschedule, TimeSpan.Zero, m_strDeviceID );

            // back up into the group of the selected partition
            devSchedule.Group = part != null ? new RCRecGroup( part.Group, part.OperationMode ) : null;

            // Any exception from the prompt or the scheduling call is reported in a message box
            // and the dialog still closes.
            try
            {
                // is the scheduling needed for backup device
                if ( DialogResult.No == MessageBox.Show( this, Properties.Resources.BackupDlgSchedBackupMsg,
                     Properties.Resources.BackupDlgSchedBackupCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question ) )
                {

                    // Declining here still leaves the earlier deletions in effect.
                    Close();
                    return ;

                }

                m_proxy.Execute( Cmds.ScheduleBackupJob, devSchedule, null, true, TimeSpan.MaxValue );
            }
            catch
            {

                // scheduling the backup has failed
                MessageBox.Show( this, Properties.Resources.BackupDlgFailBackupMsg, Properties.Resources.BackupDlgFailBackupCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand );

            }

            Close();
        }

        /// <summary>
        ///OnCancelClick which will occur when User clicks cancel button in the form
        ///This will call the form close event
        /// </summary>
        /// <param name="sender">The object that fires an event</param>
        /// <param name="e">An argument that contains the event data</param>
        private void m_btnCancel_Click( object sender, EventArgs e )
        {

            Close();

        }
        #endregion

    }

}
