/*
 * A Windows Forms control that stays hidden until its base class reports an alarm. It then clears
 * a two-column list, fills it with name/value rows, notifies subscribers and shows itself. Rows
 * come from a ProcessAlarm handler if one is attached; otherwise a default formatter puts the
 * alarm ID first and then adds one row per event entry. The two buttons forward their clicks to
 * HideClicked and AlarmClicked, and the hide button also hides the popup. Exceptions while filling
 * or notifying are written to debug output and swallowed, so the base alarm handling still runs.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace JaldeMex.CCTV.UI {
    public class RCAlarmPopup : RCAlarmControl {
        #region Types
        /// <summary>
        /// One row of the details list: name fills the first column and value the second.
        /// </summary>
        public struct AlarmParameter
        {
            public string name;
            public string value;
            public AlarmParameter(string nameStr, string valueStr)
            {
                this.name = nameStr;
                this.value = valueStr;
            }
        }
        #endregion

        #region Delegates
        public delegate void AlarmPopupDelegate(RCAlarmEventArgs args);
        /// <summary>
        /// Returns the rows to display for an alarm; a null return adds no rows.
        /// </summary>
        public delegate AlarmParameter[] ProcessAlarmDelegate(RCAlarmEventArgs alarmArgs);
        private event EventHandler m_alarmButton;
        private event EventHandler m_hideButton;
        private event AlarmPopupDelegate m_alarmRaised;
        private event ProcessAlarmDelegate m_processAlarmDetails;
        #endregion

        #region Public Events
        public event AlarmPopupDelegate AlarmPopup
        {
            add
            {
                m_alarmRaised += value;
            }
            remove
            {
                m_alarmRaised -=value;
            }            
        }

        public event EventHandler HideClicked
        {
            add
            {
                m_hideButton+= value;
            }
            remove
            {
                m_hideButton -= value;
            }
        }

        public event EventHandler AlarmClicked
        {
            add
            {
                m_alarmButton += value;
            }
            remove
            {
                m_alarmButton -= value;
            }
        }

        /// <summary>
        /// If several handlers are attached, invoking the multicast delegate yields only the last
        /// handler's array, so only that one fills the list.
        /// </summary>
        public event ProcessAlarmDelegate ProcessAlarm
        {
            add
            {
                m_processAlarmDetails += value;
            }
            remove
            {
                m_processAlarmDetails -= value;
            }
        }
        #endregion
        
        #region Private Members
        private System.ComponentModel.IContainer components;
        private Panel m_plControls;
        private Button m_alarms;
        private Button m_Hide;
        private Panel m_plAlarm;
        private ListView m_listAlarmDetails;
        private ColumnHeader m_property;
        private ColumnHeader m_value;
        #endregion

        public RCAlarmPopup()
		{
            InitializeComponent();
            
            // Items and groups are cleared only at runtime, so content set up in the designer is
            // still seen there.
            if (this.IsInRuntime == true)
            {
                m_listAlarmDetails.Groups.Clear();
                m_listAlarmDetails.Items.Clear();
            }
			
            // The popup starts hidden and becomes visible only through OnAlarmRaised.
            this.HidePopUp(true);
		}

        private void HidePopUp(bool hide)
        {
            if(hide)
                this.Hide();
            else 
                this.Show();
        }

	    private void ProcessAlarmDetails(RCAlarmEventArgs args)
	    {
	        AlarmParameter[] parameters=null;
	        if (m_processAlarmDetails != null)
	        {
	            parameters = m_processAlarmDetails(args);
	        }
	        else
	        {
	            /* use the default implementation */
	            parameters = FormatAlarmDetails(args);
	        }

            /* Add the resultant parameters to the alarm list */
	        AddAlarmParamaters(parameters);
        }
        #region Event Handling
        /// <summary>
        /// Subscribers are notified before the popup hides itself.
        /// </summary>
        private void m_Hide_Click(object sender, System.EventArgs e)
        {
            if(m_hideButton != null)
                m_hideButton(sender, e);
            
            this.HidePopUp(true);
        }

        /// <summary>
        /// Only raises AlarmClicked; the popup's visibility is left unchanged.
        /// </summary>
        private void m_alarms_Click(object sender, System.EventArgs e)
        {
            if(m_alarmButton != null)
                m_alarmButton(sender, e);
        }
        #endregion

        #region Alarm Detail UI 
        private void ClearAlarmParameters()
        {
            m_listAlarmDetails.Items.Clear();
        }

        private void AddAlarmParameter(AlarmParameter alarmParam)
        {
            m_listAlarmDetails.Items.Add(new ListViewItem(new string[] { alarmParam.name, alarmParam.value }));
        }

        /// <summary>
        /// A null array adds nothing; otherwise rows are appended in array order after any existing
        /// rows.
        /// </summary>
        private void AddAlarmParamaters(AlarmParameter[] parameters)
        {
            if (parameters != null)
            {
                foreach (AlarmParameter alarmParam in parameters)
                {
                    AddAlarmParameter(alarmParam);
                }
            }
        }

        /// <summary>
        /// The array is one longer than Event so the alarm ID takes slot 0. For example, with three
        /// event entries count is 4: slot 0 holds the ID and slots 1 to 3 take Event[0] to
        /// Event[2]. An empty Event yields only the ID row.
        /// </summary>
        private AlarmParameter[] FormatAlarmDetails(RCAlarmEventArgs alarmArgs)
        {   int count = alarmArgs.Alarm.Event.Count + 1;
            AlarmParameter[] alarmParams = new AlarmParameter[count];
            
            /* start with the Alarm ID, and then concat the rest of 
             * of the parameters */
            alarmParams[0] = new AlarmParameter("Alarm ID", alarmArgs.Alarm.AlarmID);
            
            /* loop through the rest of the parameters, and propagate the 
             * AlarmParameter array with each parameters name and value
            */
            for (int i = 1; i < count; i++)
            {
                alarmParams[i] = new AlarmParameter(alarmArgs.Alarm.Event[i - 1].FriendlyName,
                                                    alarmArgs.Alarm.Event[i - 1].SerializeValue());
            }

            return alarmParams;  
        }
        #endregion

        /// <summary>
        /// Steps run in this order: clear, fill, notify AlarmPopup, then show. If filling or a
        /// subscriber throws, the later steps are skipped, so the popup stays hidden or shows stale
        /// rows.
        /// </summary>
        protected override void OnAlarmRaised(RCAlarmEventArgs args)
        {
            try
            {
                /* always clear the alarm details for new incoming alarms*/
                this.ClearAlarmParameters();

                /* process and add the alarm details */
                this.ProcessAlarmDetails(args);

                /* fire off the alarm event */
                if (m_alarmRaised != null)
                {
                    m_alarmRaised(args);
                }

                /* always show the popup when it is raised */
                this.HidePopUp(false);
            }
            catch(Exception exp)
            {
                // The error is only traced to debug output, not rethrown, so callers never see it.
                Debug.WriteLine("RCAlarmPopUp.OnAlarmRaised(): " + exp.Message + Environment.NewLine + exp.StackTrace);
            }

            // Runs after the try block, so the base handling happens even when the steps above
            // failed.
            base.OnAlarmRaised(args);
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Owned components are released only on an explicit dispose, not during finalization.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCAlarmPopup));
            this.m_plControls = new System.Windows.Forms.Panel();
            this.m_alarms = new System.Windows.Forms.Button();
            this.m_Hide = new System.Windows.Forms.Button();
            this.m_plAlarm = new System.Windows.Forms.Panel();
            this.m_listAlarmDetails = new System.Windows.Forms.ListView();
            this.m_property = new System.Windows.Forms.ColumnHeader();
            this.m_value = new System.Windows.Forms.ColumnHeader();
            this.m_plControls.SuspendLayout();
            this.m_plAlarm.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_plControls
            // 
            resources.ApplyResources(this.m_plControls, "m_plControls");
            this.m_plControls.Controls.Add(this.m_alarms);
            this.m_plControls.Controls.Add(this.m_Hide);
            this.m_plControls.Name = "m_plControls";
            // 
            // m_alarms
            // 
            resources.ApplyResources(this.m_alarms, "m_alarms");
            this.m_alarms.Name = "m_alarms";
            this.m_alarms.UseVisualStyleBackColor = true;
            this.m_alarms.Click += new System.EventHandler(this.m_alarms_Click);
            // 
            // m_Hide
            // 
            resources.ApplyResources(this.m_Hide, "m_Hide");
            this.m_Hide.Name = "m_Hide";
            this.m_Hide.UseVisualStyleBackColor = true;
            this.m_Hide.Click += new System.EventHandler(this.m_Hide_Click);
            // 
            // m_plAlarm
            // 
            resources.ApplyResources(this.m_plAlarm, "m_plAlarm");
            this.m_plAlarm.Controls.Add(this.m_listAlarmDetails);
            this.m_plAlarm.Name = "m_plAlarm";
            // 
            // m_listAlarmDetails
            // 
            this.m_listAlarmDetails.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_property,
            this.m_value});
            resources.ApplyResources(this.m_listAlarmDetails, "m_listAlarmDetails");
            this.m_listAlarmDetails.MultiSelect = false;
            this.m_listAlarmDetails.Name = "m_listAlarmDetails";
            this.m_listAlarmDetails.UseCompatibleStateImageBehavior = false;
            this.m_listAlarmDetails.View = System.Windows.Forms.View.Details;
            // 
            // m_property
            // 
            resources.ApplyResources(this.m_property, "m_property");
            // 
            // m_value
            // 
            resources.ApplyResources(this.m_value, "m_value");
            // 
            // RCAlarmPopup
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            
            this.Controls.Add(this.m_plAlarm);
            this.Controls.Add(this.m_plControls);
            this.Name = "RCAlarmPopup";
            this.m_plControls.ResumeLayout(false);
            this.m_plAlarm.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		#endregion

    }
}
