using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using JaldeMex.CCTV.Activation;
using JALRINEX.DraviVexSuite.Manager;
using JALRINEX.DraviVexSuite.Manager.Dialogs;
using Xunit;

namespace DraviVexSuite.Tests.Manager
{
	/// <summary>
	/// The manager's start: with no licence it shows its splash, then the licence form, and ends
	/// when the form is closed, before any session or main window exists.
	/// </summary>
	public class ProgramTests
	{
		[Fact]
		public void Start_StopsAtTheLicenceForm()
		{
			Exception failure = null;
			Thread main = new Thread(() =>
			{
				try { typeof(Program).Assembly.EntryPoint.Invoke(null, null); }
				catch (Exception ex) { failure = ex; }
			});
			main.SetApartmentState(ApartmentState.STA);
			main.Start();

			RCBrandableLicenseForm licence = ManagerSession.WaitForForm<RCBrandableLicenseForm>();
			Assert.Contains(Application.OpenForms.Cast<Form>().ToArray(), f => f is Splash && f.Visible);
			Assert.Same(Splash.GetBaseForm(), licence.Owner);

			ManagerSession.OnForm(licence, f => f.Close());
			Assert.True(main.Join(20000), "the start did not end");
			// Main's handlers for unhandled exceptions stay with the process; they are taken off
			// again so the other tests see their exceptions.
			Application.ThreadException -= (ThreadExceptionEventHandler)Delegate.CreateDelegate(typeof(ThreadExceptionEventHandler),
				typeof(Program).GetMethod("OnThreadException", BindingFlags.NonPublic | BindingFlags.Static));
			AppDomain.CurrentDomain.UnhandledException -= (UnhandledExceptionEventHandler)Delegate.CreateDelegate(typeof(UnhandledExceptionEventHandler),
				typeof(Program).GetMethod("OnUnhandledException", BindingFlags.NonPublic | BindingFlags.Static));
			Assert.Null(failure);
			Assert.Null(Program.Client);
			Assert.DoesNotContain(Application.OpenForms.Cast<Form>().ToArray(), f => f is MainForm || f is LoginDlg);
		}

		[Fact]
		public void RestartNVRService_IsFalseWhereServicesCannotBeControlled()
		{
			Assert.False(Program.RestartNVRService());
		}
	}
}
