/*
 * Base map control that gives derived icons a periodic tick, asynchronous click notifications and
 * URL-based image loading. A WinForms timer, started in OnLoad, calls the virtual HandleTick on
 * the UI thread every Interval milliseconds (250 by default). Click and DoubleClick are converted
 * into calls to the ClickEvent and DoubleClickEvent listeners, each started separately with
 * BeginInvoke. LoadImage resolves relative paths against the location the assembly was loaded from
 * and downloads the bytes with WebClient.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace JaldeMex.CCTV.MapControls
{
	/// <summary>
	/// Summary description for base scriptable control.
	/// </summary>
	public class RCMapApplet : UserControl
	{
		#region Private members...
		/// <summary>
		/// Method invokers
		/// </summary>
		private MethodInvoker m_oClick;
		private MethodInvoker m_oDoubleClick;
		private IContainer components;
		private Timer m_timer;
		/// <summary>
		/// Written at most once, through ObjectID.
		/// </summary>
		private string m_uniqueID;
		private RCMapControlType m_controlType;
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() 
		{
			this.components = new Container();
			ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCMapApplet));
			this.m_timer = new System.Windows.Forms.Timer(this.components);

			this.SuspendLayout();
			// 
			// m_timer
			// 
			this.m_timer.Interval = 250;
			this.m_timer.Tick += new EventHandler(this.OnTimerTick);

			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Name = "RCMapApplet";
			this.ResumeLayout(false);
		}
		#endregion

		protected override void Dispose( bool disposing )
		{
			try 
			{
				if( disposing )
				{
					if( components != null )
						components.Dispose();
				}
			}
			finally 
			{
				base.Dispose( disposing );
			}
		}

		#region Public constructor(s)...
		/// <summary>
		/// Default constructor
		/// </summary>
		internal RCMapApplet() : base()
		{
			// This path leaves the control type at its default value and does not wire the click
			// handlers.
			InitializeComponent();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="controlType">Control type</param>
		public RCMapApplet(RCMapControlType controlType)
		{
			m_controlType = controlType;

			InitializeComponent();

			// Wire up the click and double-click events
			Click += OnClick;
			DoubleClick += OnDoubleClick;
		}

		private void OnDoubleClick(object sender, EventArgs e)
		{
			// Reads the field once, so an add or remove running on another thread cannot change it
			// between the null check and the loop.
			var click = m_oDoubleClick;
			if (click == null) return;

			// Delegate BeginInvoke accepts only a single target, hence the loop over the
			// invocation list. Listeners run on thread-pool threads, not the UI thread, and one
			// slow listener does not delay the others.
			foreach (MethodInvoker listener in click.GetInvocationList())
				listener.BeginInvoke(OnInvoked, listener);
		}

		private void OnClick(object sender, EventArgs e)
		{
			var click = m_oClick;
			if (click == null) return;

			foreach (MethodInvoker listener in click.GetInvocationList())
				listener.BeginInvoke(OnInvoked, listener);
		}

		/// <summary>
		/// The listener was passed as AsyncState so that EndInvoke can be called on the same
		/// delegate. EndInvoke rethrows any exception the listener raised, on this callback's
		/// thread.
		/// </summary>
		private void OnInvoked(IAsyncResult asyncResult)
		{
			var ret = asyncResult.AsyncState as MethodInvoker;
			ret.EndInvoke(asyncResult);
		}
		#endregion

		#region Protected events and methods...

		protected override void OnLoad(EventArgs e)
		{
			// HandleTick never runs before the control has loaded.
			m_timer.Start();
			base.OnLoad(e);
		}

		protected virtual void HandleTick()
		{
		}

		/// <summary>
		/// Returns null on any failure, such as a bad URL, a network error or undecodable data, and
		/// writes the exception to the console. Callers treat null as "no image". The MemoryStream
		/// is deliberately not disposed, because Image.FromStream needs its stream to stay open for
		/// the image's lifetime.
		/// </summary>
		protected Image LoadImage(string url)
		{
			try
			{
				using (WebClient wc = new WebClient())
				{
					return Image.FromStream(new MemoryStream(wc.DownloadData(GetResourceUrl(url))));
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				return null;
			}
		}
		#endregion

		#region Protected, Internal, and Private utility functions/properties
		/// <summary>
		/// Convert a relative resource URL into an absolute URL
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		protected string GetResourceUrl(string url)
		{
			if (url == null) return null;
			// Anything beginning with "http", which includes "https", is returned unchanged.
			if (url.StartsWith("http") || url.StartsWith("https")) return url;
			if (url.StartsWith("/")) return RootPath + url;
			return Path + url;
		}

		protected Uri CodeBase
		{
			get { return new Uri(Assembly.GetExecutingAssembly().CodeBase); }
		}

		protected string MapsetName
		{
			get
			{
				// For the path "/maps/bin/x.dll", the index is 5, so the result is "maps/",
				// including the trailing slash.
				int iSlashAt = CodeBase.AbsolutePath.IndexOf('/', 1);
				return CodeBase.AbsolutePath.Substring(1, iSlashAt);
			}
		}

		protected string Server
		{
			get { return CodeBase.Authority; }
		}

		protected string RootPath
		{
			get { return CodeBase.GetLeftPart(UriPartial.Authority) + '/' + MapsetName; }
		}

		protected string Path
		{
			get
			{
				// GetLeftPart drops any query or fragment. Everything up to and including the last
				// slash is then kept.
				string general = CodeBase.GetLeftPart(UriPartial.Path);
				int lastSlash = general.LastIndexOf('/');
				return general.Substring(0, lastSlash + 1);
			}
		}

		/// <summary>
		/// A null lease makes a remoted instance live until its domain unloads instead of expiring.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
		#endregion

		#region Public properties...
		public RCMapControlType ControlType
		{
			get { return m_controlType; }
		}
		/// <summary>
		/// Handle the click event. The click event will be fired asynchronously.
		/// </summary>
		public event MethodInvoker ClickEvent
		{
			// Synchronized locks the instance, so concurrent subscriptions are not lost.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_oClick = (MethodInvoker)Delegate.Combine(m_oClick, value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_oClick = (MethodInvoker)Delegate.Remove(m_oClick, value); }
		}

		/// <summary>
		/// Handle the double-click event. The double-click event will be fired asynchronously.
		/// </summary>
		public event MethodInvoker DoubleClickEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_oDoubleClick = (MethodInvoker)Delegate.Combine(m_oDoubleClick, value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_oDoubleClick = (MethodInvoker)Delegate.Remove(m_oDoubleClick, value); }
		}

		/// <summary>
		/// Write-once and non-empty. A second assignment throws even if it is the same value.
		/// </summary>
		public string ObjectID
		{
			get { return m_uniqueID; }
			set
			{
				if (string.IsNullOrEmpty(value))
					throw new ArgumentException("Cannot set ObjectID to null or empty");
				if (!string.IsNullOrEmpty(m_uniqueID))
					throw new InvalidOperationException("ObjectID has already been set on this control");
				m_uniqueID = value;
			}
		}

		/// <summary>
		/// Sets the tick period, which is also the alarm's flash rate.
		/// </summary>
		public int Interval
		{
			get { return m_timer.Interval; }
			set { m_timer.Interval = value; }
		}

		#endregion

		#region Private functions...
		private void OnTimerTick(object sender, EventArgs e)
		{
			HandleTick();
		}
		#endregion
	}
}
