/*
 * Keeps a table of export task controls, one per export package request. StartAnExportingPackage
 * wraps each request in a task control, adds it to the table panel and starts it; if starting
 * throws, the control is removed, the error is logged and the exception is rethrown. When a task
 * control raises ControlCleared, the handler moves to the UI thread, unsubscribes and removes that
 * control. The client passed to each new task is whatever SetClient last stored, so SetClient has
 * to run before any export starts. On dispose, UnregisterControlClearHandlers detaches this
 * control's handler from every task control still in the table.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Windows.Forms;
using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.UI.Properties;

namespace JaldeMex.CCTV.UI.Export
{
    public partial class RCExportPkgTableCtrl
        : UserControl
    {
        public RCExportPkgTableCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only task controls created after this call receive the new client.
        /// </summary>
        public void SetClient(RCServerClient client)
        {
            this.m_client = client;
        }

        public void StartAnExportingPackage(RCExportPackageRequest exportPkgReq)
        {
            RCExportPkgTaskCtrl task = new RCExportPkgTaskCtrl(m_client, exportPkgReq);

            // This subscription lets a finished task remove itself from the table; it is undone in
            // OnExportPkgControlCleared or, for tasks still present, in
            // UnregisterControlClearHandlers.
            task.ControlCleared += new RCExportPkgTaskCtrl.RCExportPkgTaskCtrlClearHandler(OnExportPkgControlCleared);

            // The control is added before StartExporting, so it is already in the table while the
            // export starts; the catch block takes it out again if starting fails.
            lock (m_tblExportTaskTable)
            {
                m_tblExportTaskTable.Controls.Add(task);
                m_tblExportTaskTable.Refresh();
            }

            try
            {
                task.StartExporting();
            }
            catch (Exception ex)
            {
                // unregister if error occurs
                lock (m_tblExportTaskTable)
                {
                    m_tblExportTaskTable.Controls.Remove(task);
                    m_tblExportTaskTable.Refresh();
                }
                RCLog.ERROR("RCExportPkgTableCtrl", "Exception while attempting to export an Export Package: {0}", ex.Message);
                throw ex;
            }


        }

        /// <summary>
        /// ControlCleared may be raised off the UI thread. In that case the same call is queued
        /// with BeginInvoke and this call returns at once, so the removal always runs later on the
        /// UI thread.
        /// </summary>
        private void OnExportPkgControlCleared(object sender, RCExportPkgTaskCtrl.RCExportPkgTaskCtrlClearEventArgs args)
        {
            if (InvokeRequired)
            {
                RCExportPkgTaskCtrl.RCExportPkgTaskCtrlClearHandler d =
                    new RCExportPkgTaskCtrl.RCExportPkgTaskCtrlClearHandler(OnExportPkgControlCleared);
                BeginInvoke(d, new object[] { sender, args });
                return;
            }

            if (args.ExportPkgTaskCtrl != null)
            {
                lock (m_tblExportTaskTable)
                {
                    // Unsubscribing with a new delegate instance works because delegates with the
                    // same target and method compare equal.
                    args.ExportPkgTaskCtrl.ControlCleared -= new RCExportPkgTaskCtrl.RCExportPkgTaskCtrlClearHandler(OnExportPkgControlCleared);
                    m_tblExportTaskTable.Controls.Remove(args.ExportPkgTaskCtrl);
                }
                Refresh();
            }
        }

        /// <summary>
        /// True when the table holds no controls, meaning no export task is shown any more.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                lock (m_tblExportTaskTable)
                {
                    if (m_tblExportTaskTable == null || m_tblExportTaskTable.Controls == null || m_tblExportTaskTable.Controls.Count == 0)
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// After this runs, a task control that is cleared later no longer calls back into this
        /// control.
        /// </summary>
        private void UnregisterControlClearHandlers()
        {
            RCExportPkgTaskCtrl task;

            lock (m_tblExportTaskTable)
            {
                if (m_tblExportTaskTable != null && m_tblExportTaskTable.Controls != null && m_tblExportTaskTable.Controls.Count != 0)
                {
                    foreach (Control control in m_tblExportTaskTable.Controls)
                    {
                        // Only RCExportPkgTaskCtrl children have a handler attached; any other
                        // child control is skipped.
                        if (control is RCExportPkgTaskCtrl)
                        {
                            task = control as RCExportPkgTaskCtrl;
                            if (task != null)
                            {
                                task.ControlCleared -= new RCExportPkgTaskCtrl.RCExportPkgTaskCtrlClearHandler(OnExportPkgControlCleared);
                            }
                        }
                    }
                }
            }
        }
    }
}
