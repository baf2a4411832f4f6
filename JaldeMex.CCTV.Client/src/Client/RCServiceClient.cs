/*
 * Base for clients of one remote service interface. The constructor validates the interface and
 * its implementation, then collects the interface's method names and the names of the interfaces
 * it inherits. It asks the server which permissions each method needs and compares them with the
 * current user's permissions, filling a per-method flag table that subclasses read through
 * CanCallMethod. Server events reach subclasses through InternalOnEvent, which forwards them to
 * the overridable OnEvent.
 */
namespace JaldeMex.CCTV.Client
{
	#region References

	using System;
	using System.Reflection;
	using System.Security;
	using System.Security.Cryptography;
	using System.Net.Sockets;
	using Galvoza.Core.Utilities;
	using Galvoza.NetMedEx.Utility;


	#endregion

	#region RCServiceClient

	public abstract class RCServiceClient : BaseAsync
	{
		#region Construction

		protected RCServiceClient(RCServerClient client, Type serviceType, IRCClientService service)
		{
			ParamCheck.NotNull(client);
			// serviceType must be an interface assignable to IRCClientService, and service must
			// implement it.
			ParamCheck.IsInterface(serviceType);
			ParamCheck.IsInstanceOf(serviceType, typeof(IRCClientService));
			ParamCheck.IsInstanceOf(service, serviceType);

			m_client = client;
			m_service = service;
			m_serviceTypes.Add(serviceType.FullName);
			// Every method name starts as not allowed; only RefreshPerms can set a flag to true.
			foreach(MethodInfo method in serviceType.GetMethods())
			{
				m_methods.Add(method.Name, false);
			}
			foreach(Type inheritedInterface in serviceType.GetInterfaces())
			{
				// The shared base interface is left out of the service names queried, but its
				// methods are still recorded.
				if(inheritedInterface != typeof(IRCClientService))
					m_serviceTypes.Add(inheritedInterface.FullName);
				foreach(MethodInfo method in inheritedInterface.GetMethods())
				{
					m_methods.Add(method.Name, false);
				}
			}

			RefreshPerms();
		}

		#endregion

		#region Utility

		private void RefreshPerms()
		{
			using(this.SyncRoot.Enter())
			{
				string[] perms = m_client.User.Permissions;
				// Service and method names are copied into arrays so that the loops run over fixed
				// snapshots.
				string[] serviceKeys = new string[m_serviceTypes.Count];
				m_serviceTypes.CopyTo(serviceKeys, 0);
				string[] methodKeys = new string[m_methods.Count];
				m_methods.Keys.CopyTo(methodKeys, 0);
				foreach(string service in serviceKeys)
				{
					foreach(string method in methodKeys)
					{
						string[] nPerms;
						try
						{
							nPerms = m_service.GetMinReqPerms(Token, service, method);
							// A null reply or an exception leaves the method's flag unchanged and
							// records none of its permissions.
							if(nPerms == null) {LOG.INFO(false, "Service does not support service {0} method {1}.", service, method); continue;}
						}
						catch(Exception e)
						{
							LOG.WARN(true, "Unable to get permissions for service {0} method {1}.\nPossibly unsupported by this server.\n{2}", service, method, e.ToString());
							continue;
						}
						// Required permission names are recorded as keys for ServicePermissions.
						m_knownPerms.SetRange(nPerms, null);
						bool access = true;
						// Access needs every required permission, each matched exactly or covered
						// by the administration permission. For example, requiring A and B when
						// the user holds only A gives false, and an empty requirement list gives
						// true. Each service name is queried for every method name, so a method's
						// flag is set by the last service name that answers without null or error.
						for(int nIndex = 0; nIndex < nPerms.Length; nIndex++)
						{
							bool itemOk = false;
							for(int index = 0; index < perms.Length; index++)
							{
								if(perms[index] == "PelviVel.Permission.Administration" || perms[index] == nPerms[nIndex])
								{
									itemOk = true; break;
								}
							}
							access &=itemOk;
							if(!access) break;
						}
						m_methods[method] = access;
					}
				}
			}
		}

		#endregion

		#region Data members

		RCServerClient m_client;
		IRCClientService m_service;
		BoolTable m_methods = new BoolTable();
		StringList m_serviceTypes = new StringList();
		StringTable m_knownPerms = new StringTable();

		#endregion

		#region Properties

		protected RCServer ServerRef { get { return m_client.ServerRef; } }
		protected IRCServer Server { get { return this.ServerRef.Server; } }
		protected RCServerClient ServerClient { get { return m_client; } }

		#endregion

		#region Events

		protected virtual void OnEvent(RCEvent evt)
		{
		}

		#endregion

		#region Service Reference

		protected IRCClientService Service
		{
			get
			{
				using(this.SyncRoot.Enter())
				{
					this.CheckDisposed();
					return m_service;
				}
			}
		}

		/// <summary>
		/// Names not collected in the constructor always report false.
		/// </summary>
		protected bool CanCallMethod(string method)
		{
			BoolTable table = m_methods;
			if(table == null) return false;
			if(!table.ContainsKey(method)) return false;
			return table[method];
		}

		/// <summary>
		/// Disposal is checked first, and the result is null when no server client is set.
		/// </summary>
		protected string Token { get { this.CheckDisposed(); return m_client == null ? null : m_client.Token; } }
		protected string Username { get { return this.User.Username; } }
		protected string FullName { get { return this.User.FullName; } }

		#endregion

		#region Async helpers

		#endregion

		#region Internal Methods

		/// <summary>
		/// Gets the subset of known permissions required for the service methods.
		/// </summary>
		/// <remarks>
		/// <para>
		/// May return an empty list or partial list if only some methods are
		/// supported by this service.
		/// </para>
		/// </remarks>
		protected internal string[] ServicePermissions
		{
			get
			{
				try
				{
					// Returns the permission names recorded by RefreshPerms; any failure while
					// copying is logged and yields an empty array.
					string[] perms = new string[m_knownPerms.Count];
					m_knownPerms.Keys.CopyTo(perms, 0);
					return perms;
				}
				catch(Exception e)
				{
					LOG.ERROR(false, "Failed to get set of known permissions: {0}", e.Message);
					return new string[0];
				}
			}
		}

		protected string[] AllServicePermissions
		{
			get
			{
				return m_client.AllServicePermissions;
			}
		}

		internal void Shutdown()
		{
			this.BaseDispose();
		}

		internal void InternalOnEvent(RCEvent evt)
		{
			ParamCheck.NotNull(evt);
			// Exceptions from a subclass's OnEvent are logged and are not passed back to the
			// caller.
			try { this.OnEvent(evt); }
			catch(Exception e) { LOG.ERROR(true, "Failed to handle event: {0}", e.Message); }
		}

		#endregion

		#region Public Methods

		public RCUserInfo User { get { this.CheckDisposed(); return m_client == null ? null : m_client.User; } }

		public IAsyncResult BeginCanAccessResource(string resourceID, AsyncCallback callback, object asyncState)
		{
			return base.BeginInvoke("CanAccessResource", new object[] { resourceID }, callback, asyncState);
		}

		public bool CanAccessResource(string resourceID)
		{
			using(this.SyncRoot.Enter())
			{
				this.CheckDisposed();
				return m_client.CanAccessResource(resourceID);
			}
		}

		public bool EndCanAccessResource(IAsyncResult asyncResult)
		{
			return (bool) this.EndInvoke("CanAccessResource", asyncResult);
		}

		#endregion
	}

	#endregion
}
