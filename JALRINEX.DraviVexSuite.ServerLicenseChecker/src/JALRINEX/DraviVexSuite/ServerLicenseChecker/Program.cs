/*
 * Decides at startup whether to show a license activation form, and routes errors to a log. Main
 * registers the process-wide exception handlers first, then scans the arguments for the
 * "/show-invalid-only" switch. If the server reports it is licensed and the switch was given, it
 * exits with no window; otherwise it runs the form until closed. The installer class starts this
 * same executable with that switch after installation, so a window appears only when no valid
 * license is found.
 */
using System;
using System.Windows.Forms;
using JaldeMex.CCTV.Server;
using JALRINEX.DraviVexSuite.ServerLicenseChecker.Properties;
using System.Threading;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using Microsoft.Win32;

namespace JALRINEX.DraviVexSuite.ServerLicenseChecker
{
    internal sealed class Program
    {

        #region Constants

        /// <summary>
        /// Must match the built executable's file name, because the installer joins it to its own
        /// assembly directory to start the checker.
        /// </summary>
        internal const string ExecutableName = @"JALRINEX.DraviVexSuite.ServerLicenseChecker.exe";
        /// <summary>
        /// Passed unchanged to the license form's constructor.
        /// </summary>
        internal const string CUSTOMER_ID = "f00c6a05-9ea9-4ddf-954b-b10e549831f1";

        #endregion

        #region Program Entry Point

        /// <summary>
        /// Application Main Entry Point
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {

            // Only matters when the server reports it is licensed; an unlicensed server always
            // gets the form.
            bool notLicenseMessage = false;

            Application.ThreadException += OnThreadException;

            // Sends UI-thread exceptions to OnThreadException instead of the default Windows Forms
            // dialog; this takes effect only if set before any form is created.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            foreach (string arg in args)
            {
                // Lower-casing makes the match case-insensitive, so "/Show-Invalid-Only" also
                // counts; the scan stops at the first match.
                if (arg.ToLower() == "/show-invalid-only")
                {
                    notLicenseMessage = true;
                    break;
                }
            }

            if (DraviVexSuite.Server.DraviVexServer.IsLicensed() == true)
            {
                if (notLicenseMessage == true)
                {
                    return;
                }
            }

            JaldeMex.CCTV.Activation.RCBrandableLicenseForm lf = new JaldeMex.CCTV.Activation.RCBrandableLicenseForm(CUSTOMER_ID);
            lf.AllowOfflineActivation = true;
            lf.AllowRestart = false;
            lf.BrandedName = "DraviVexSuite";
            lf.ErrorLogCallback = LicenseFormError;

            // Blocks on the message loop until the form is closed.
            Application.Run(lf);
        }

        /// <summary>
        /// The error type argument is ignored; only the message text is logged.
        /// </summary>
        static void LicenseFormError(JaldeMex.CCTV.Activation.RCLicenseControl.Error type, string error)
        {
            try
            {
                RCLog.ERROR("License Form", "License Form Error: {0}", error);
            }
            catch (Exception ex)
            {
                // If this second log call also throws, that exception is not caught here.
                RCLog.ERROR("License Form", "Error while displaying error: {0}", ex.ToString());
            }
        }


        private static void HandleExceptions(Exception ex)
        {
            // With a debugger attached the exception is rethrown, wrapped, so execution breaks
            // there instead of logging and exiting.
            if (System.Diagnostics.Debugger.IsAttached == true)
            {
                throw new Exception(ex.Message, ex);
            }
            else
            {
                RCLog.FATAL("Program", "Application has encountered an error and will exit: {0}", ex.ToString());
                Application.Exit();
            }
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // We already handle error in debug mode
            if (System.Diagnostics.Debugger.IsAttached == true)
            {
                HandleExceptions(e.ExceptionObject as Exception);
                return;
            }

            // Terminating on fatal error (very bad)
            if (e.IsTerminating == true)
            {
                // The runtime ends the process anyway in this case, so the exception is only
                // logged and an exit is requested.
                RCLog.FATAL("Program", "Fatal exception caught in application");
                HandleExceptions(e.ExceptionObject as Exception);
                return;
            }

            // Thread aborts are logged at info level and do not prompt the user.
            if (e.ExceptionObject as ThreadAbortException != null)
            {
                RCLog.INFO("Program", "Unhandled thread abort exception");
                return;
            }

            RCLog.ERROR("Program", "Unhandled exception detected in application");

            // Prompt the user... very bad
            string message = string.Format(Resources.AppMsgUnhandledErrorPattern, e.ExceptionObject as Exception);
            // The user chooses between Retry and Cancel; a non-Exception object is formatted as
            // null.
            DialogResult result = MessageBox.Show(message, Resources.AppCaptionUnhandledError, MessageBoxButtons.RetryCancel, MessageBoxIcon.Stop);

            // Cancel exits; Retry or any other result returns, and the application keeps running.
            switch (result)
            {
                case DialogResult.Cancel:
                    Application.Exit();
                    break;

                default:
                    return;
            }
        }

        private static void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // Outside a debugger, any UI-thread exception logs and exits at once, with no Retry
            // prompt.
            HandleExceptions(e.Exception);
        }

        #endregion
    }

    /// <summary>
    /// RunInstaller(true) lets installer tools find and run this class when the assembly is
    /// installed.
    /// </summary>
    [RunInstaller(true)]
    public class CheckerInstaller : Installer
    {
        public CheckerInstaller()
            : base()
        {
        }

        protected override void OnAfterInstall(System.Collections.IDictionary savedState)
        {
            // The base call comes first so the standard after-install handling completes before
            // the checker starts.
            base.OnAfterInstall(savedState);
            try
            {
                string checkerLoc = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Program.ExecutableName);
                // Started without waiting for it to finish, so installation goes on while the
                // check runs.
                Process.Start(checkerLoc, "/show-invalid-only");
            }
            catch
            {
                // Any failure to start the process, not only a missing file, shows this same
                // message.
                MessageBox.Show(Resources.InstallerMsgLicenseCheckerNotFound, Resources.InstallerCaptionLicensing, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

    }
}
