// Test helper: the manager's session (Program.Client) with the JaldeMex.CCTV.Client tests' CCTV server, published
// from an application domain of its own on a loopback port the server picks, and the helpers that
// drive the manager's windows on their own threads.
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using DraviVexSuite.Tests.Client;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Client;
using JALRINEX.DraviVexSuite.Manager;
using Xunit;

namespace DraviVexSuite.Tests.Manager
{
	public sealed class ManagerSession : IDisposable
	{
		private readonly AppDomain m_domain;
		private readonly TcpClientChannel m_channel;
		private readonly IRCServer m_remote;
		public readonly TestCctvServer Server;
		public readonly RCServerClient Client;

		public ManagerSession()
		{
			RCClientLib.Initialise();
			m_domain = AppDomain.CreateDomain("manager-server", null, AppDomain.CurrentDomain.SetupInformation);
			Server = (TestCctvServer)m_domain.CreateInstanceAndUnwrap(typeof(TestCctvServer).Assembly.FullName, typeof(TestCctvServer).FullName);
			int port = Server.Publish();
			m_channel = new TcpClientChannel("manager-test-client-" + Guid.NewGuid().ToString("N"), null);
			ChannelServices.RegisterChannel(m_channel, false);

			// The client as Main makes it, up to the licence check of the media router at the end of
			// its constructor, which refuses here; the session goes on behind it.
			Client = (RCServerClient)FormatterServices.GetUninitializedObject(typeof(RCServerClient));
			TargetInvocationException refused = Assert.Throws<TargetInvocationException>(() =>
				typeof(RCServerClient).GetConstructor(new Type[] { typeof(string) }).Invoke(Client, new object[] { Guid.NewGuid().ToString("N") }));
			Assert.IsType<LicenseException>(refused.InnerException);
			m_remote = (IRCServer)Activator.GetObject(typeof(IRCServer), "tcp://127.0.0.1:" + port + "/cctv");
			Client.SetServer(new RCServer(m_remote, "127.0.0.1"));
			Program.Client = Client;
		}

		public void Login()
		{
			Client.Login(TestCctvServer.UserName, TestCctvServer.Password);
		}

		/// <summary>Logs out, ready for another login to the same server.</summary>
		public void Logout()
		{
			if (Client.IsLoggedIn)
				Client.Logout();
			Client.SetServer(new RCServer(m_remote, "127.0.0.1"));
		}

		public void Dispose()
		{
			try
			{
				if (Client.IsLoggedIn)
					Client.Logout();
			}
			finally
			{
				Program.Client = null;
				ChannelServices.UnregisterChannel(m_channel);
				AppDomain.Unload(m_domain);
			}
		}

		/// <summary>The first open form of type T that matches, waiting up to 20 s.</summary>
		public static T WaitForForm<T>(Func<T, bool> match = null) where T : Form
		{
			DateTime end = DateTime.Now.AddSeconds(20);
			while (DateTime.Now < end)
			{
				T form = Application.OpenForms.Cast<Form>().ToArray().OfType<T>()
					.FirstOrDefault(f => f.IsHandleCreated && f.Visible && (match == null || match(f)));
				if (form != null)
					return form;
				Application.DoEvents();
				Thread.Sleep(50);
			}
			throw new TimeoutException("No " + typeof(T).Name + " opened (open: " + string.Join(", ", Application.OpenForms.Cast<Form>().ToArray().Select(f => f.GetType().Name)) + ")");
		}

		/// <summary>Runs an action on the form's own thread.</summary>
		public static void OnForm(Form form, Action<Form> action)
		{
			form.Invoke((MethodInvoker)delegate { action(form); });
		}

		/// <summary>The form's control of that name.</summary>
		public static T Find<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true).Single();
		}
	}
}
