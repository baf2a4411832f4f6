/*
 * Keeps a local table of map sets, keyed by ID, in step with a map service client and re-raises
 * changes as control events. On login it subscribes to the client's added, deleted and updated
 * notifications, clears the table and requests the full list. An added or updated notification
 * fetches that one map set; when the fetch completes, the map set is stored and the matching event
 * is raised, chosen by a tag passed as async state. Every client callback first re-posts itself
 * onto the control's thread with BeginInvoke, so the callbacks touch the table there. Delete,
 * update, upload and download pass through to the client after a login check; upload wraps the
 * caller's progress handler so progress and completion reach it on the control's thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.Utility;

namespace JaldeMex.CCTV.UI
{
	public class RCMapControl : RCBaseControl
	{
		/// <summary>
		/// These strings serve two purposes: they key the handler store behind the public events,
		/// and they tag get requests so OnGetMapsetComplete can tell which event to raise.
		/// </summary>
		const string MapsetAddedEvent = "MapsetAddedEvent";
		const string MapsetDeletedEvent = "MapsetDeletedEvent";
		const string MapsetUpdatedEvent = "MapsetUpdatedEvent";

		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Map sets keyed by MapsetID. List and get results fill it, delete notifications prune it,
		/// and each login clears it.
		/// </summary>
		private MapsetTable m_mapsets = new MapsetTable();

		public RCMapControl()
		{
			InitializeComponent();
		}

		#region Private members
		private void PrivOnMapsetAdded(object sender, RCMapClientEventArgs e)
		{
			// The client may raise this on its own thread. Re-posting the same handler with the
			// same arguments runs the body on the control's thread instead.
			if (InvokeRequired)
			{
				BeginInvoke(new RCMapClientEventHandler(PrivOnMapsetAdded), new object[]{sender, e});
				return;
			}

			// When logged out or when the client reports no get permission, the notification is
			// dropped and the table keeps its old entry.
			if (IsLoggedIn && MapClient.CanGetMapset)
			{
				// MapsetAddedEvent as async state makes the completion raise MapsetAdded rather
				// than MapsetUpdated.
				this.MapClient.BeginGetMapset(e.MapsetID, new AsyncCallback(OnGetMapsetComplete), MapsetAddedEvent);
			}
		}

		private void PrivOnMapsetUpdated(object sender, RCMapClientEventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new RCMapClientEventHandler(PrivOnMapsetUpdated), new object[]{sender, e});
				return;
			}

			if (IsLoggedIn && MapClient.CanGetMapset)
			{
				this.MapClient.BeginGetMapset(e.MapsetID, new AsyncCallback(OnGetMapsetComplete), MapsetUpdatedEvent);
			}
		}

		private void PrivOnMapsetDeleted(object sender, RCMapClientEventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new RCMapClientEventHandler(PrivOnMapsetDeleted), new object[]{sender, e});
				return;
			}

			// A deletion needs no server call. The cached object is read before removal so the
			// event can still carry it. An ID not in the table raises nothing.
			RCMapset mapset = m_mapsets[e.MapsetID];
			if (mapset != null)
			{
				m_mapsets.Remove(e.MapsetID);

				// MapsetsChanged goes before the specific event, the same order
				// OnGetMapsetComplete uses.
				OnMapsetsChanged(new EventArgs());
				OnMapsetDeleted(new RCMapEventArgs(mapset));
			}
		}

		/// <summary>
		/// The results are stored by indexer, so an ID already in the table is replaced rather than
		/// skipping the change notification. OnLoggedIn clears the table before the list request so
		/// that map sets from an earlier session do not remain.
		/// </summary>
		private void OnListMapsetsComplete(IAsyncResult asyncResult)
		{
			if (this.InvokeRequired)
			{
				BeginInvoke(new AsyncCallback(OnListMapsetsComplete), new object[]{asyncResult});
				return;
			}

			try
			{
				RCMapset[] mapsets = MapClient.EndListMapsets(asyncResult);
				foreach (RCMapset mapset in mapsets)
				{
					m_mapsets[mapset.MapsetID] = mapset;
				}

				// One MapsetsChanged is raised after the whole list is stored, not one per item.
				// If EndListMapsets throws, the table is left untouched.
				OnMapsetsChanged(new EventArgs());
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}
		}

		private void OnGetMapsetComplete(IAsyncResult asyncResult)
		{
			if (this.InvokeRequired)
			{
				BeginInvoke(new AsyncCallback(OnGetMapsetComplete), new object[] { asyncResult });
				return;
			}

			try
			{
				// Holds the tag given at BeginGetMapset. Any state other than the added or updated
				// tag stores the map set and raises only MapsetsChanged.
				string eventType = asyncResult.AsyncState as string;

				// If this throws, nothing is stored, no event is raised, and the exception goes to
				// HandleException.
				RCMapset mapset = MapClient.EndGetMapset(asyncResult);
				m_mapsets[mapset.MapsetID] = mapset;

				OnMapsetsChanged(new EventArgs());

				switch (eventType)
				{
					case MapsetAddedEvent:
						OnMapsetAdded(new RCMapEventArgs(mapset));
						break;
					case MapsetUpdatedEvent:
						OnMapsetUpdated(new RCMapEventArgs(mapset));
						break;
				}
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}
		}

		/// <summary>
		/// The client's progress and completion callbacks carry only one object. UploadMapset
		/// passes this pair as both, so each callback can reach the caller's handler and the
		/// caller's own parameter.
		/// </summary>
		private class UserProgress
		{
			public RCProgressHandler Handler;
			public object UserParam;
		}

		private void PrivOnUploadProgress(object sender, RCProgressEventArgs clientArgs)
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new RCProgressHandler(PrivOnUploadProgress), new object[] { sender, clientArgs });
				return;
			}

			// The args are rebuilt so the caller receives its own userparam, with this control as
			// sender.
			UserProgress param = clientArgs.UserParam as UserProgress;
			RCProgressEventArgs args = new RCProgressEventArgs(clientArgs.Progress, param.UserParam);

			param.Handler(this, args);
		}

		private void PrivOnUploadComplete(IAsyncResult asyncResult)
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new AsyncCallback(PrivOnUploadComplete), new object[] { asyncResult });
				return;
			}

			// The caller is always told once that the upload finished. The third constructor
			// argument is true, Success is true only when a map set came back, and any exception
			// is handed over in the args rather than rethrown.
			RCMapset mapset = null;
			Exception exCaught = null;

			try
			{
				mapset = MapClient.EndUploadMapset(asyncResult);
			}
			catch (Exception e)
			{
				exCaught = e;
			}

			UserProgress param = asyncResult.AsyncState as UserProgress;

			RCProgress progress = new RCProgress(0.0);
			RCProgressEventArgs args = new RCProgressEventArgs(progress, param.UserParam, true);
			args.Success = (mapset != null);
			args.Exception = exCaught;

			param.Handler(this, args);
		}
		#endregion

		#region Protected members
		[Browsable(false)]
		protected RCMapClient MapClient
		{
			// The client is looked up again on each access. The as cast yields null if the service
			// client is not an RCMapClient.
			get { return GetServiceClient(typeof(IRCMapService)) as RCMapClient; }
		}
		protected override void ListRequiredServices(TypeList list)
		{
			// The map service is added before the base class adds its own entries.
			list.Add(typeof(IRCMapService));

			base.ListRequiredServices(list);
		}

		protected override void OnLoggedIn(EventArgs e)
		{
			if (MapClient != null)
			{
				// The client's notifications are subscribed before the table is cleared and the
				// list is requested, so a change during the list request still reaches the table.
				MapClient.MapsetAdded += new RCMapClientEventHandler(PrivOnMapsetAdded);
				MapClient.MapsetDeleted += new RCMapClientEventHandler(PrivOnMapsetDeleted);
				MapClient.MapsetUpdated += new RCMapClientEventHandler(PrivOnMapsetUpdated);

				m_mapsets.Clear();
				if (MapClient.CanListMapsets)
				{
					MapClient.BeginListMapsets(new AsyncCallback(OnListMapsetsComplete), null);
				}
			}

			base.OnLoggedIn(e);
		}

		protected override void OnLoggedOut(EventArgs e)
		{
			if (MapClient != null)
			{
				// Removing with fresh delegates works because delegate equality compares target
				// and method.
				MapClient.MapsetAdded -= new RCMapClientEventHandler(PrivOnMapsetAdded);
				MapClient.MapsetDeleted -= new RCMapClientEventHandler(PrivOnMapsetDeleted);
				MapClient.MapsetUpdated -= new RCMapClientEventHandler(PrivOnMapsetUpdated);
			}

			base.OnLoggedOut(e);
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					if (components != null) 
					{
						components.Dispose();
					}
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		protected virtual void OnMapsetAdded(RCMapEventArgs args)
		{
			CallEventAsync(MapsetAddedEvent, args);
		}

		protected virtual void OnMapsetUpdated(RCMapEventArgs args)
		{
			CallEventAsync(MapsetUpdatedEvent, args);
		}

		protected virtual void OnMapsetDeleted(RCMapEventArgs args)
		{
			CallEventAsync(MapsetDeletedEvent, args);
		}

		/// <summary>
		/// This hook is empty. Subclasses can override it to react to any table change from a list,
		/// get or delete.
		/// </summary>
		protected virtual void OnMapsetsChanged(EventArgs args)
		{
		}
		#endregion

		#region Public members
		[Browsable(false)]
		public RCMapset[] Mapsets
		{
			get
			{
				// A snapshot copy: later table changes do not show in the returned array, and
				// changes to the array do not reach the table.
				RCMapset[] mapsets = new RCMapset[m_mapsets.Count];
				m_mapsets.Values.CopyTo(mapsets, 0);

				return mapsets;
			}
		}

		[Browsable(false)]
		public bool CanListMapsets
		{
			get
			{
				return IsLoggedIn && MapClient.CanListMapsets;
			}
		}

		[Browsable(true), Category("PelviVel")]
		public event RCMapEventHandler MapsetAdded
		{
			add { AddHandler(MapsetAddedEvent, value); }
			remove { RemoveHandler(MapsetAddedEvent, value); }
		}

		[Browsable(true), Category("PelviVel")]
		public event RCMapEventHandler MapsetDeleted
		{
			add { AddHandler(MapsetDeletedEvent, value); }
			remove { RemoveHandler(MapsetDeletedEvent, value); }
		}
        
		[Browsable(true), Category("PelviVel")]
		public event RCMapEventHandler MapsetUpdated
		{
			add { AddHandler(MapsetUpdatedEvent, value);}
			remove { RemoveHandler(MapsetUpdatedEvent, value); }
		}

		/// <summary>
		/// The Begin and End methods call CheckLoggedIn first. The Async variants instead skip the
		/// call silently when logged out or when the client reports no permission.
		/// </summary>
		public IAsyncResult BeginDeleteMapset(string mapsetID, AsyncCallback callback, object asyncState)
		{
			CheckLoggedIn();

			return MapClient.BeginDeleteMapset(mapsetID, callback, asyncState);
		}

		public void AsyncDeleteMapset(string mapsetID)
		{
			if (IsLoggedIn && MapClient.CanDeleteMapset)
			{
				MapClient.AsyncDeleteMapset(mapsetID);
			}
		}

		public void EndDeleteMapset(IAsyncResult asyncResult)
		{
			CheckLoggedIn();

			MapClient.EndDeleteMapset(asyncResult);
		}

		public IAsyncResult BeginUpdateMapset(string mapsetID, RCMapObject[] mapObjects, AsyncCallback callback, object asyncState)
		{
			CheckLoggedIn();

			return MapClient.BeginUpdateMapset(mapsetID, mapObjects, callback, asyncState);
		}

		public void AsyncUpdateMapset(string mapsetID, RCMapObject[] mapObjects)
		{
			if (IsLoggedIn && MapClient.CanUpdateMapset)
			{
				MapClient.AsyncUpdateMapset(mapsetID, mapObjects);
			}
		}

		public void EndUpdateMapset(IAsyncResult asyncResult)
		{
			CheckLoggedIn();

			MapClient.EndUpdateMapset(asyncResult);
		}

		/// <summary>
		/// When upload is not allowed, the handler is called once, at once and on the caller's
		/// thread, with a final failed report carrying an InvalidOperationException. Either way the
		/// caller gets exactly one completion report.
		/// </summary>
		public void UploadMapset(string filepath, string mapsetName, string existID, RCProgressHandler progressHandler, object userparam)
		{
			if (IsLoggedIn && MapClient.CanUploadMapset)
			{
                UserProgress param = new UserProgress();
                param.Handler = progressHandler;
                param.UserParam = userparam;

			    // The same UserProgress object goes in as the progress user parameter and as the
			    // async state, so both callbacks unwrap it.
			    MapClient.BeginUploadMapset(filepath, mapsetName, existID, new RCProgressHandler(PrivOnUploadProgress), param,
											 new AsyncCallback(PrivOnUploadComplete), param);
			}
			else
			{
				RCProgress prog = new RCProgress(0.0);
				RCProgressEventArgs args = new RCProgressEventArgs(prog, userparam, true);
				args.Exception = new InvalidOperationException("User not logged in or does not have required permissions");
				args.Success = false;

				progressHandler(this, args);
			}
		}

		public IAsyncResult BeginDownloadMapset(string mapsetID, string filename, AsyncCallback callback, object asyncState)
		{
			CheckLoggedIn();

			return MapClient.BeginDownloadMapset(mapsetID, filename, callback, asyncState);
		}

		public void EndDownloadMapset(IAsyncResult asyncResult)
		{
			CheckLoggedIn();

			MapClient.EndDownloadMapset(asyncResult);
		}

		#endregion

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCMapControl));
			this.SuspendLayout();
			// 
			// RCMapControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "RCMapControl";
			this.ResumeLayout(false);

		}
	}
}
