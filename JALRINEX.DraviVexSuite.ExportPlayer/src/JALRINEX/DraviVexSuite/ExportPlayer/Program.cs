/*
 * Entry point of the player. It sets the UI culture, hooks handlers for unhandled exceptions and
 * creates a per-launch temp folder. It then initialises the UI and server libraries against a
 * license file that sits beside the executable, and runs MainForm with that folder as its
 * recording directory. A license failure shows a warning instead. On exit it shuts down the UI
 * library and deletes the temp folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

using JaldeMex.CCTV;
using JaldeMex.CCTV.UI;
using JaldeMex.CCTV.Server;

namespace JALRINEX.DraviVexSuite.ExportPlayer {
    internal sealed class Program {
        #region Constants

        #endregion

        #region Private Variables

        const string CustomerID = "REPLACE_WITH_CUSTOMER_ID";
        private static string sm_tempDir;

        #endregion

        #region Properties

        private static string LicenseDir {
            // The license file is looked up beside the executing assembly, not in the working
            // directory.
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        private static string LicensePath {
            get { return Path.Combine(LicenseDir, "JALRINEX.DraviVexSuite.ExportPlayer.ral"); }
        }

        #endregion

        #region Entry Point

        [STAThread]
        static void Main(string[] args) {
            // finds the current localization
            System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;

            Application.EnableVisualStyles();
            Application.DoEvents();

            Properties.Resources.Culture = System.Threading.Thread.CurrentThread.CurrentCulture;

            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(OnThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
            try {
                // initalialize and license the UI and playback core functionality
                sm_tempDir = Path.Combine(Path.GetTempPath(), "jalrinex_vsoipsuite_exportplayer_" + DateTime.UtcNow.Ticks.ToString());
                Directory.CreateDirectory(sm_tempDir);

                bool retCode = false;
                string resultMessage;
                retCode = RCUILib.Initialise(CustomerID, LicensePath, out resultMessage);
                if (retCode) {
                    // The server library is initialised only if the UI library succeeded; either
                    // failure becomes a LicenseException, and resultMessage is not shown.
                    retCode = RCServerLib.Initialise(CustomerID, LicensePath, out resultMessage);
                }

                if (!retCode) {
                    throw new LicenseException(typeof(Program));
                }
                // run the application
                Application.Run(new MainForm(sm_tempDir));
            }
            catch (LicenseException) {
                MessageBox.Show(
                    Properties.Resources.LicenseMsgNotValid,
                    Properties.Resources.LicenseCaptionNotValid,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            finally {
                RCUILib.Shutdown();
                // sm_tempDir is null only when the code failed before assigning it; errors from
                // the recursive delete are swallowed.
                if (sm_tempDir != null) {
                    try {
                        Directory.Delete(sm_tempDir, true);
                    }
                    catch { }
                }
            }
        }

        private static void HandleExceptions(Exception ex) {
            // we must rethrow the exception to the debugger for it to catch
            if (Debugger.IsAttached)
                throw new Exception(ex.Message, ex);

            RCLog.FATAL("Program", "Application has encountered an error and will exit: {0}", ex.ToString());

            Application.Exit();
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e) {
            if (Debugger.IsAttached) {
                HandleExceptions(e.ExceptionObject as Exception);
                return;
            }
            // When IsTerminating is true, the runtime ends the process after this handler whatever
            // it does.
            if (e.IsTerminating) {
                RCLog.FATAL("Program", "Fatal exception caught in application");
                HandleExceptions(e.ExceptionObject as Exception);
                return;
            }
            
            // thread abort exceptions are thrown super frequently, and being notified everytime is really annoying
            if (e.ExceptionObject is System.Threading.ThreadAbortException) {
                // we still want some level of output.
                RCLog.INFO("Program", "Unhandled thread abort exception");
                return;
            }

            RCLog.ERROR("Program", "Unhandled exception detected in application");

            string message = String.Format(Properties.Resources.AppMsgUnhandledErrorPattern, e.ExceptionObject as Exception);

            // Retry just returns and lets the application carry on, while Cancel exits it.
            switch (MessageBox.Show(message, Properties.Resources.AppCaptionUnhandledError,
                        MessageBoxButtons.RetryCancel, MessageBoxIcon.Error)) {
                case DialogResult.Cancel:
                    Application.Exit();
                    break;
            }
        }

        private static void OnThreadException(object sender, System.Threading.ThreadExceptionEventArgs e) {
            // Exceptions on the UI thread skip the dialog and go straight to logging and exit.
            HandleExceptions(e.Exception);
        }

        #endregion
    }
}
