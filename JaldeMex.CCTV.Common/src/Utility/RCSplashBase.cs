using System;
using System.Threading;
using System.Windows.Forms;

namespace JaldeMex.CCTV.Utility
{
    /// <summary>
    /// Base of an application's splash form. The one splash runs on its own UI thread and stays
    /// alive until the application ends, as owner of the login, licence and message boxes; the
    /// static members reach it from any thread.
    /// </summary>
    public class RCSplashBase : Form
    {
        private static RCSplashBase sm_splash;
        private static Thread sm_thread;

        /// <summary>
        /// Creates a form of the given type on a new STA thread and runs its message loop there;
        /// returns once the form is shown.
        /// </summary>
        public static void ShowSplash(Type formType)
        {
            using (ManualResetEvent shown = new ManualResetEvent(false))
            {
                sm_thread = new Thread(delegate()
                {
                    RCSplashBase form = (RCSplashBase)Activator.CreateInstance(formType);
                    form.Shown += delegate { shown.Set(); };
                    sm_splash = form;
                    Application.Run(form);
                });
                sm_thread.SetApartmentState(ApartmentState.STA);
                sm_thread.IsBackground = true;
                sm_thread.Name = "Splash";
                sm_thread.Start();
                shown.WaitOne();
            }
        }

        /// <summary>
        /// Closes the splash and ends its thread.
        /// </summary>
        public static void CloseSplash()
        {
            RCSplashBase splash = sm_splash;
            if (splash == null)
                return;
            if (splash.IsHandleCreated && !splash.IsDisposed)
                splash.BeginInvoke(new MethodInvoker(splash.Close));
            sm_thread.Join(5000);
            sm_splash = null;
        }

        /// <summary>
        /// The splash form, or null before ShowSplash.
        /// </summary>
        protected static RCSplashBase Splash
        {
            get { return sm_splash; }
        }

        /// <summary>
        /// True when the caller is not on the splash's thread.
        /// </summary>
        public static new bool InvokeRequired
        {
            get { return ((Control)sm_splash).InvokeRequired; }
        }

        /// <summary>
        /// Runs the delegate on the splash's thread and returns its result.
        /// </summary>
        public static new object Invoke(Delegate method)
        {
            return ((Control)sm_splash).Invoke(method);
        }

        /// <summary>
        /// Runs the delegate with its arguments on the splash's thread and returns its result.
        /// </summary>
        public static new object Invoke(Delegate method, params object[] args)
        {
            return ((Control)sm_splash).Invoke(method, args);
        }
    }
}
