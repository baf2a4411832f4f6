/*
 * Base for controls that need a license and a logged-in server client. The constructor checks for
 * a design-time or runtime license and throws if there is none. SetClient binds one RCServerClient
 * and follows its login and logout events, moving them onto the UI thread. On login the control
 * enables itself only if the client offers every service the subclass lists; on logout it disables
 * itself. The user-parameter routines delegate to the client and have asynchronous wrappers.
 */
using System;
using System.Collections.Generic;
using Galvoza.Shared;
using JaldeMex.CCTV.Client;
using JaldeMex.Activate;
using System.ComponentModel;

namespace JaldeMex.CCTV.UI
{
	public class RCBaseControl : RCAsyncControl
	{
		#region Component Designer generated code
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code
		
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.Name = "RCBaseControl";
			this.ResumeLayout(false);
		}
		#endregion
		#endregion

		public RCBaseControl()
		{
			InitializeComponent();

			// Runs before the license check, which reads RCUILib.LicensePath through LicObj.
			if (IsInDesign && !RCUILib.IsInitialised)
			{
				LOG.INFO(true, "Initialising design-time control library");
				RCUILib.InitDesign();
			}

			// Make sure runtime/design license is available to run control
			object val = JaldeMex.Activate.RAValidator.CheckLicense(
				new LicObj());

			// A null result from CheckLicense means no license was found, so the control is not
			// constructed. The message depends on whether it is design time or runtime.
			if (val == null)
			{
				if (IsInDesign)
				{
					throw new LicenseException(GetType(), this,
						"No design time license found");
				}
				else
				{
					throw new LicenseException(GetType(), this,
						"No runtime license found");
				}
			}
		}

				#region Properties
		[System.ComponentModel.Browsable(false)]
		protected bool IsLoggedIn
		{
			get { return m_client != null && m_client.IsLoggedIn; }
		}
		[System.ComponentModel.Browsable(false)]
		protected RCServerClient Client
		{
			get { return m_client; }
		}
				#endregion

		/// <summary>
		/// Can be called only once per control; a second call throws even if it passes the same
		/// client. If the client is already logged in, its LoggedIn event has passed, so the login
		/// handling runs here.
		/// </summary>
		public void SetClient(RCServerClient client)
		{
			if (m_client != null)
			{
				throw new InvalidOperationException(
					"Client has already been set on this control");
			}

			m_client = client;
			m_client.LoggedIn +=new EventHandler(InternalLoggedIn);
			m_client.LoggedOut += new EventHandler(InternalLoggedOut);

			if (m_client.IsLoggedIn)
			{
				FireLoggedInEvent();
			}
		}

		/// <summary>
		/// For example, if the required list is {A, B} and the client offers only A, the control is
		/// disabled and OnLoggedIn is not called. An empty list throws.
		/// </summary>
		private void FireLoggedInEvent()
		{
			TypeList list = new TypeList();
			ListRequiredServices(list);

			if (list.Count == 0)
			{
				throw new InvalidOperationException(
					"Sub class must require at least one service");
			}

			// Make sure all required services are available - otherwise deny access to this control
			for (int i=0; i < list.Count; i++)
			{
				if (!m_client.HasService(list[i]))
				{
					Enabled = false;
					return;
				}
			}

			Enabled = true;
			OnLoggedIn(EventArgs.Empty);
		}
		private void InternalLoggedIn(object sender, EventArgs e)
		{
			// Client events may arrive on another thread. BeginInvoke re-posts the handler to the
			// control's thread without waiting for it.
			if (InvokeRequired)
			{
				BeginInvoke(new EventHandler(InternalLoggedIn),new object[] {sender,e});
			}
			else
			{
				FireLoggedInEvent();
			}
		}
		private void InternalLoggedOut(object sender, EventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new EventHandler(InternalLoggedOut),new object[] {sender,e});
			}
			else
			{
				OnLoggedOut(e);
			}
		}
		protected void CheckLoggedIn()
		{
			if (!IsLoggedIn)
			{
				throw new InvalidOperationException(
					"Client is not logged into server");
			}
		}
		/// <summary>
		/// The default adds nothing. A subclass that does not override this gets an exception from
		/// FireLoggedInEvent when a login happens.
		/// </summary>
		protected virtual void ListRequiredServices(TypeList list)
		{
		}
		/// <summary>
		/// Returns null when there is no client or it is not logged in.
		/// </summary>
		protected RCServiceClient GetServiceClient(Type serviceOrClientType)
		{
			if (!IsLoggedIn)
			{
				return null;
			}

			RCServerClient client = m_client;
			if (client == null)
			{
				return null;
			}

			return client.GetServiceClient(serviceOrClientType);
		}

		protected virtual void OnLoggedIn(EventArgs e)
		{
			Enabled = true;
		}
		/// <summary>
		/// An override that skips the base call leaves the control enabled after logout.
		/// </summary>
		protected virtual void OnLoggedOut(EventArgs e)
		{
			Enabled = false;
		}
		/// <summary>
		/// Detaches from the client and signals logout so subclasses see the disabled state. The
		/// base class is still disposed if any of this throws.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			try
			{
				if(disposing)
				{
					if (components != null) 
					{
						components.Dispose();
					}
					if (m_client != null)
					{
						m_client.LoggedIn -= new EventHandler(InternalLoggedIn);
						m_client.LoggedOut -= new EventHandler(InternalLoggedOut);
					}
					m_client = null;
					OnLoggedOut(EventArgs.Empty);
				}
			}
			finally
			{
				base.Dispose( disposing );
			}
		}

				#region Get/Set Parameter Routines
		public IAsyncResult BeginGetUserParam(String paramName,
			AsyncCallback callback, Object asyncState)
		{
			return DoBeginInvoke(
				"GetUserParam",
				new Object[] { paramName },
				callback, asyncState);
		}
		/// <summary>
		/// Returns null both when no client is set and when the call fails; a failure is logged
		/// with its message only.
		/// </summary>
		public RCParam GetUserParam(String paramName)
		{
			if (m_client == null)
			{
				return null;
			}

			try
			{
				return m_client.GetUserParam(paramName);
			}
			catch (Exception e)
			{
				LOG.ERROR(true,
					"Failed to get user param: {0}",
					e.Message);
				return null;
			}
		}
		/// <summary>
		/// The as cast yields null if the stored result is not an RCParam.
		/// </summary>
		public RCParam EndGetUserParam(IAsyncResult asyncResult)
		{
			return DoEndInvoke("GetUserParam", asyncResult) as RCParam;
		}

		public void SetUserParamAsync(RCParam param)
		{
			OneWayInvoke("SetUserParam", new Object[] { param });
		}
		/// <summary>
		/// Does nothing without a client. Any exception is logged and swallowed, so callers get no
		/// failure signal.
		/// </summary>
		public void SetUserParam(RCParam param)
		{
			if (m_client == null)
			{
				return;
			}

			try
			{
				m_client.SetUserParam(param);
			}
			catch (Exception e)
			{
				LOG.ERROR(true,
					"Failed to set user param: {0}",
					e.Message);
			}
		}
				#endregion
		
		#region Data Members
		private RCServerClient m_client = null;
		#endregion
		/// <summary>
		/// Passed to RAValidator.CheckLicense in the constructor. It supplies the license path from
		/// RCUILib and a fixed product name.
		/// </summary>
		[LicenseProvider(typeof(JaldeMex.Activate.RAValidator))]
		private sealed class LicObj : IRapidLicensedObject
		{
			public LicObj()
			{
			}

			#region IRapidLicensedObject Members

			string IRapidLicensedObject.LicensePath
			{
				get { return RCUILib.LicensePath; }
			}

			string IRapidLicensedObject.ProductName
			{
				get { return "RapidCCTV.Client"; }
			}

			#endregion
		}

		/// <summary>
		/// Holds the service types a subclass lists in ListRequiredServices.
		/// </summary>
		protected sealed class TypeList : List<Type>
		{
			
		}
	}
}
