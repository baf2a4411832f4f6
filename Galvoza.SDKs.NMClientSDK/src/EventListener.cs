/*
 * Exposes event subscription and connection handling by forwarding every call to an EventManager
 * obtained from EventManager.GetInstance. Subscribing to one of the four events attaches the
 * handler directly to the manager's matching event, so the manager raises the handlers.
 * Unsubscribing removes them from the manager. In design mode no manager is fetched and m_eman
 * stays null.
 */
using System;
using System.ComponentModel;

using Galvoza.Core.Data;
using Galvoza.Core.Events;
using Galvoza.Core.Logging;
using Galvoza.Core.SDK;

using Galvoza.Shared.Events;

namespace Galvoza.SDKs.NMClientSDK
{
	/// <summary>
	/// Local implementation of a client side event listener
	/// </summary>
	public sealed class EventListener : BaseSDKComponent, IEventListener
	{
		// communication
		private EventManager m_eman;
		

		/// <summary>
		/// The add and remove accessors keep no list of their own, so how long a handler stays
		/// attached is governed by the manager.
		/// </summary>
		public event EventListenerDelegate GenericEvent
		{
			add { m_eman.GenericEvent += value; }
			remove { m_eman.GenericEvent -= value; }
		}

		public event EventListenerDelegate VideoLossEvent
		{
			add { m_eman.VideoLossEvent += value; }
			remove { m_eman.VideoLossEvent -= value; }
		}

		public event EventListenerDelegate VideoMotionEvent
		{
			add { m_eman.VideoMotionEvent += value; }
			remove { m_eman.VideoMotionEvent -= value; }
		}

		public event EventListenerDelegate AlarmEvent
		{
			add { m_eman.AlarmEvent += value; }
			remove { m_eman.AlarmEvent -= value; }
		}

		
		// Private member handling
		public EventListener() : this(null) 
		{
			if (!IsInDesign)
				m_eman = EventManager.GetInstance();
		}
		
		/// <summary>
		/// Public constructor to create the event listener
		/// </summary>
		/// <param name="container"></param>
		public EventListener(System.ComponentModel.IContainer container)  : base(container)
		{
			if (!IsInDesign)
				m_eman = EventManager.GetInstance();
		}

		/// <summary>
		/// Only base disposal runs; the manager is not disconnected or released here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			lock(SyncRoot)
			{
				if (!IsDisposed)
				{
				}
			}

			base.Dispose(disposing);
		}
		
		#region IConnector implementation calls
		
		#region Asynchronous connection methods

		public IAsyncResult BeginConnect(string target, NamedValue[] options, AsyncCallback callback,  object asyncState)
		{
			return m_eman.BeginConnect(target,options,callback,asyncState);
			
		}

		public void EndConnect(IAsyncResult result)
		{
			m_eman.EndConnect(result);
		}

		public bool IsConnecting
		{
			get
			{
				return m_eman.IsConnecting;
			}
		}

		#endregion

		#region Synchronous connection methods
		
		/// <summary>
		/// Connection state lives in the manager, so targets connected through it are what
		/// IsConnected and Targets report here.
		/// </summary>
		public void Connect(string target)
		{
			m_eman.Connect(target);
		}
		
		public void Connect(string target, params NamedValue[] options)
		{
			m_eman.Connect(target, options);
		}
		
		#endregion
		
		public bool IsConnected
		{
			get { return m_eman.IsConnected; }
		}
		
		public string[] Targets
		{
			get { return m_eman.Targets; }
		}
		
		public void Disconnect()
		{
			m_eman.Disconnect();
		}
		
		public void Disconnect(string target)
		{
			m_eman.Disconnect(target);
		}
		
		#endregion
	}
}
