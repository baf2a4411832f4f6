using System;
using System.Threading;
using System.Windows.Forms;
using DraviVexSuite.Tests.Client;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Utility;
using JALRINEX.DraviVexSuite;
using JALRINEX.DraviVexSuite.Manager.Dialogs;
using Xunit;

namespace DraviVexSuite.Tests.Manager
{
	/// <summary>
	/// The splash on its own thread, and the login it owns: the password ageing rules that
	/// Splash.PerformLogin applies after the login dialog, against the test's server.
	/// </summary>
	public class SplashTests
	{
		[Fact]
		public void SplashBase_ShowsOnItsOwnThread_AndInvokesThere()
		{
			Splash.ShowSplash();
			try
			{
				RCSplashBase splash = Splash.GetBaseForm();
				Assert.True(splash.IsHandleCreated);
				Assert.True(RCSplashBase.InvokeRequired);
				int splashThread = (int)RCSplashBase.Invoke(new Func<int>(() => Thread.CurrentThread.ManagedThreadId));
				Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, splashThread);
				Assert.Equal(ApartmentState.STA, (ApartmentState)RCSplashBase.Invoke(new Func<ApartmentState>(() => Thread.CurrentThread.GetApartmentState())));
				Assert.StartsWith("Version ", (string)RCSplashBase.Invoke(new Func<string>(() => ManagerSession.Find<Label>(splash, "m_version").Text)));
				Assert.True((bool)RCSplashBase.Invoke(new Func<bool>(() => splash.Visible && splash.TopMost)));

				Splash.HideSplash();
				Assert.False((bool)RCSplashBase.Invoke(new Func<bool>(() => splash.TopMost)));
			}
			finally
			{
				Splash.CloseSplash();
			}
		}

		private const string Old = TestCctvServer.Password;
		// The history keeps the old passwords' hashes, not the passwords.
		private static readonly string History = Hash("first") + "\n" + Hash("second") + "\n";

		private static string Hash(string password)
		{
			return RCPassHasher.HashPassword(RCPassHasher.SecureHash, password);
		}

		/// <summary>
		/// Logs in through the login dialog (Lite: the local server, as the session has it) and
		/// returns what PerformLogin answered; changePassword answers the change dialogs.
		/// </summary>
		private static DialogResult PerformLogin(ManagerSession session, RCUser user, Action<Form> changePassword = null)
		{
			session.Server.UserManager.Put(user);
			Splash.ShowSplash();
			try
			{
				DialogResult result = DialogResult.None;
				Exception failure = null;
				Thread login = new Thread(() =>
				{
					try { result = Splash.PerformLogin(session.Client); }
					catch (Exception ex) { failure = ex; }
				});
				login.Start();

				LoginDlg dlg = ManagerSession.WaitForForm<LoginDlg>(f => ManagerSession.Find<ComboBox>(f, "m_serverDropDown").Items.Count > 0);
				ManagerSession.OnForm(dlg, f =>
				{
					ManagerSession.Find<TextBox>(f, "m_ctrlUserName").Text = TestCctvServer.UserName;
					ManagerSession.Find<TextBox>(f, "m_ctrlPassword").Text = Old;
					ManagerSession.Find<Button>(f, "m_btnLogin").PerformClick();
				});
				if (changePassword != null)
					changePassword(ManagerSession.WaitForForm<ChangeOwnPasswordDlg>());
				Assert.True(login.Join(20000), "the login did not end");
				Assert.Null(failure);
				return result;
			}
			finally
			{
				Splash.CloseSplash();
			}
		}

		private static RCUser User(DateTime created, TimeSpan expiry)
		{
			RCUser user = new RCUser(TestCctvServer.UserID, TestCctvServer.UserName, "Test User", true, null);
			user.SetParam(RCUserConst.Params.PasswordCreation, created);
			user.SetParam(RCUserConst.Params.PasswordExpiryPeriod, expiry);
			user.SetParam(Const.Params.PasswordHistory, History);
			return user;
		}

		private static void Change(Form dlg, string newPassword, bool cancel = false)
		{
			ManagerSession.OnForm(dlg, f =>
			{
				ManagerSession.Find<TextBox>(f, "m_ctrlOldPassword").Text = Old;
				ManagerSession.Find<TextBox>(f, "m_ctrlNewPassword").Text = newPassword;
				ManagerSession.Find<TextBox>(f, "m_ctrlConfirmPassword").Text = newPassword;
				ManagerSession.Find<Button>(f, cancel ? "m_btnCancel" : "m_btnOK").PerformClick();
			});
		}

		[Fact]
		public void PerformLogin_ANewPassword_IsForcedAndKeptInTheHistory()
		{
			using (ManagerSession session = new ManagerSession())
			{
				Assert.Equal(DialogResult.OK, PerformLogin(session, User(DateTime.MinValue, TimeSpan.FromDays(30)), dlg => Change(dlg, "third")));

				Assert.Equal(TestCctvServer.UserID + "|" + Old + "|third", session.Server.UserManager.LastPassword);
				RCUser stored = session.Server.UserManager.GetUser(TestCctvServer.UserID);
				Assert.Equal(History + Hash(Old) + "\n", stored[Const.Params.PasswordHistory].AsString);
				Assert.False(RCObject.IsMinDateTime(stored[RCUserConst.Params.PasswordCreation].AsDateTime.ToUniversalTime()));
			}
		}

		[Fact]
		public void PerformLogin_AnExpiredPassword_IsRefused()
		{
			using (ManagerSession session = new ManagerSession())
			{
				Assert.Equal(DialogResult.Cancel, PerformLogin(session, User(DateTime.Now.AddDays(-31), TimeSpan.FromDays(30))));
				session.Logout();
				Assert.Equal(DialogResult.OK, PerformLogin(session, User(DateTime.Now.AddDays(-29), TimeSpan.FromDays(30))));
			}
		}

		[Fact]
		public void PerformLogin_APasswordFromTheHistory_IsRefused()
		{
			using (ManagerSession session = new ManagerSession())
			{
				Assert.Equal(DialogResult.Cancel, PerformLogin(session, User(DateTime.MinValue, TimeSpan.FromDays(30)), dlg =>
				{
					Change(dlg, "second");
					// The refusal, then the change dialog again, which the user cancels.
					Form refusal = ManagerSession.WaitForForm<Form>(f => f.Text == "Password Change Failed");
					ManagerSession.OnForm(refusal, f => f.Close());
					Change(ManagerSession.WaitForForm<ChangeOwnPasswordDlg>(f => f != dlg || f.Visible), "", cancel: true);
				}));
				Assert.Null(session.Server.UserManager.LastPassword);
			}
		}
	}
}
