/*
 * Shows devices in a Windows Forms tree built from their slash-separated full names, with a group
 * node for each path segment and a device node holding the device itself. When the base control
 * delivers a device list, the tree is rebuilt from scratch, and devices that were visible before
 * stay visible. Icons come from explicit indexes or from named images, and they reflect output
 * state and lost communications read from client services. Dragging a device onto another location
 * renames it and its descendants through a chain of asynchronous updates, and per-update refreshes
 * are held back while the chain runs. Client events are marshalled to the UI thread before nodes
 * are touched, and subscriptions last from login to logout.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.ComponentModel.Design;

using JaldeMex.CCTV;
using JaldeMex.CCTV.Client;

#endregion

namespace JaldeMex.CCTV.UI
{
	public class RCDeviceTree : RCDeviceControl {

		#region flagrant use of classes

		/// <summary>
		/// Tree node that is either a group or a device. It counts as a group exactly while no
		/// device is attached, so setting Device turns a group node into a device node; AddDevice
		/// does this when a device's path ends on an existing group.
		/// </summary>
		protected class DeviceNode : TreeNode {
			
			private RCDevice m_device;

			public DeviceNode(string nodeName, RCDevice device) : base(nodeName) {
				m_device = device;
			}

			public DeviceNode(string nodeName) : this(nodeName, null) {}

			public bool IsDevice {
				get { return (m_device != null); }
			}

			public bool IsGroup {
				get { return (m_device == null); }
			}

			public RCDevice Device {
				get { return m_device; }
				set { m_device = value; }
			}
		}

		#endregion

		#region Constants

		/// <summary>
		/// Keys passed to AddHandler, RemoveHandler and CallEventAsync to store and raise the
		/// public events below. Each key must stay distinct, or two events would share one handler
		/// list.
		/// </summary>
		private const string DeviceDoubleClickedEvent = "DeviceDoubleClicked";
		private const string DeviceClickedEvent = "DeviceClicked";
		private const string DeviceRightClickedEvent = "DeviceRightClicked";
		private const string DeviceSelectedEvent = "DeviceSelected";

		private const string RootSelectedEvent = "RootSelectedEvent";
		private const string LocationSelectedEvent = "LocationSelectedEvent";
		#endregion

		#region Component Designer generated code

		private IContainer components;
		private TreeView m_treeView;
		private ToolTip m_toolTip;

		/// <summary>
		/// Disposes the designer container, which owns the tooltip, before the base control is
		/// disposed.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The path separator "/" must match the '/' used to split names in AddDevice and FindNode,
		/// because FullPath is parsed back into device names in OnTreeDragDrop and
		/// SelectedLocation. DragOver is wired on both the tree and the hosting control.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCDeviceTree));
			this.m_treeView = new System.Windows.Forms.TreeView();
			this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// m_treeView
			// 
			this.m_treeView.AllowDrop = true;
			this.m_treeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
			resources.ApplyResources(this.m_treeView, "m_treeView");
			this.m_treeView.Name = "m_treeView";
			this.m_treeView.PathSeparator = "/";
			this.m_treeView.DoubleClick += new System.EventHandler(this.OnTreeDoubleClick);
			this.m_treeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnTreeDragDrop);
			this.m_treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnSelected);
			this.m_treeView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
			this.m_treeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnNodeMouseClick);
			this.m_treeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.OnTreeItemDrag);
			this.m_treeView.DragOver += new System.Windows.Forms.DragEventHandler(this.OnTreeDragOver);
			// 
			// m_toolTip
			// 
			this.m_toolTip.ShowAlways = true;
			// 
			// RCDeviceTree
			// 
			this.AllowDrop = true;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.m_treeView);
			this.Name = "RCDeviceTree";
			this.DragOver += new System.Windows.Forms.DragEventHandler(this.OnTreeDragOver);
			this.ResumeLayout(false);
		}

		#endregion

		#region Variables

		/// <summary>
		/// Wraps the image list and looks up image indexes by name. ItemIndex returns a negative
		/// value when no image has that name.
		/// </summary>
		private RCImageList m_imageList = new RCImageList();

		/// <summary>
		/// Each icon index pair holds an explicit normal and selected image index; -1 means unset,
		/// and the matching icon property then looks up a named image instead.
		/// </summary>
		private int m_groupImageIndex = -1;
		private int m_groupSelImageIndex = -1;

		private int m_camSelIndex = -1;
		private int m_camIndex = -1;

		private int m_trigSelIndex = -1;
		private int m_trigIndex = -1;

		private int m_complexSelIndex = -1;
		private int m_complexIndex = -1;

		private int m_ptzSelIndex = -1;
		private int m_ptzIndex = -1;

		private int m_monitorSelIndex = -1;
		private int m_monitorIndex = -1;

		private int m_evtSourceIndex = -1;
		private int m_evtSourceSelIndex = -1;

		private int m_unknownSelIndex = -1;
		private int m_unknownIndex = -1;

		private int m_outputSelIndex = -1;
		private int m_outputIndex = -1;

        /// <summary>
        /// Sole top-level node. Every device and group hangs below it, and SelectRootNode and
        /// ExpandRoot rely on it being Nodes[0].
        /// </summary>
        private DeviceNode m_deviceRoot;

        /// <summary>
        /// Device whose description the tooltip currently shows, so moving within the same node
        /// does not reset the tooltip.
        /// </summary>
        string m_toolTipDeviceID;

        /// <summary>
        /// Node being dragged from this tree; null when no drag started here. Drag-over and drop
        /// accept nothing while it is null.
        /// </summary>
        DeviceNode m_dragNode;
        private bool m_canRearrange = true;

        /// <summary>
        /// True while a chain of moves started by a drop is in progress; OnDeviceUpdated then skips
        /// the full refresh after each step.
        /// </summary>
        bool m_multiMove = false;

        /// <summary>
        /// When true, a lost-comms change is also shown on camera and output descendants of the
        /// affected container; it also makes AddDevice query comms state for every device type.
        /// </summary>
        bool m_showCommsLostChildren;

        bool m_showDescriptions = true;
		#endregion

		/// <summary>
		/// The root starts with no text and no device, so it is a group until RootName is set.
		/// Sorting keeps siblings in alphabetical order whatever order devices arrive in.
		/// </summary>
		public RCDeviceTree() {
			InitializeComponent();

			m_deviceRoot = new DeviceNode(null, null);
			m_treeView.Nodes.Add(m_deviceRoot);
			
			m_treeView.Sorted = true;
		}

		#region Logic

        /// <summary>
        /// Shows the description of the device under the pointer. Setting the same tooltip again is
        /// skipped by comparing device IDs, and over a group or empty space the tooltip is cleared
        /// and deactivated. With ShowDescriptions off, the tooltip is left as it is.
        /// </summary>
        void OnMouseMove(object sender, MouseEventArgs e) {
            DeviceNode node = m_treeView.GetNodeAt(e.X, e.Y) as DeviceNode;
            if (!m_showDescriptions) return;
            if (node != null && node.IsDevice) {
                if (node.Device.DeviceID == m_toolTipDeviceID) return;
                m_toolTip.Active = true;
                m_toolTip.SetToolTip(m_treeView, node.Device.Description);
                m_toolTipDeviceID = node.Device.DeviceID;
            }
            else {
                m_toolTip.SetToolTip(m_treeView, null);
                m_toolTipDeviceID = null;
                m_toolTip.Active = false;
            }
        }

		/// <summary>
		/// Adds a device 
		/// </summary>
		private void AddDevice(string[] nodes, 
								int index, 
								TreeNode current, 
								RCDevice device,
                                BoolTable expanded) {

			//do we contain any of these nodes
			DeviceNode subnode = null;
			// Takes the first child whose text equals the current segment; a device and a group
			// with the same name at one level would share this node.
			foreach (TreeNode node in current.Nodes) {
				if (node.Text == nodes[index]) {
					subnode = node as DeviceNode;
					break;
				}
			}

			//we're at a new node
			if (index == (nodes.Length - 1)) {
				// Last segment: the device goes on this node. An existing group node of the same
				// name is converted in place, keeping its children; for example "Site/Cam1"
				// arriving after "Site/Cam1/Lens" turns the group Cam1 into a device node.
				if (subnode == null) {
					subnode = new DeviceNode(nodes[index], device);
					current.Nodes.Add(subnode);

				}
				else {
					subnode.Device = device;
				}

                // Device type decides the icon pair. An output with its output state set gets the
                // set-state icons; any unrecognised type gets the unknown icons.
                switch (device.DeviceType) {
                    case "PelviVel.Devices.Type.Camera" :
                        subnode.ImageIndex = CameraIcon;
                        subnode.SelectedImageIndex = SelectedCameraIcon;
                        break;
                    case "PelviVel.Devices.Type.Trigger" :
                        subnode.ImageIndex = TriggerIcon;
                        subnode.SelectedImageIndex = SelectedTriggerIcon;
                        break;
                    case "PelviVel.Devices.Type.ComplexDevice":
                        subnode.ImageIndex = ComplexDeviceIcon;
                        subnode.SelectedImageIndex = SelectedComplexDeviceIcon;
                        break;
                    case "PelviVel.Devices.Type.PTZDevice":
                        subnode.ImageIndex = PtzIcon;
                        subnode.SelectedImageIndex = SelectedPtzIcon;
                        break;
                    case "PelviVel.Devices.Type.Display":
                        subnode.ImageIndex = MonitorIcon;
                        subnode.SelectedImageIndex = SelectedMonitorIcon;
                        break;
                    case "PelviVel.Devices.Type.EventSource":
                        subnode.ImageIndex = EventSourceIcon;
                        subnode.SelectedImageIndex = SelectedEventSourceIcon;
                        break;
                    case "PelviVel.Devices.Type.Output":
                        if( GetOutputState(device.DeviceID) ) {
                            SetOutputSet(subnode);
                        } else {
                            subnode.ImageIndex = OutputIcon;
                            subnode.SelectedImageIndex = SelectedOutputIcon;
                        }
                        break;
                    default :
                        subnode.ImageIndex = UnknownIcon;
                        subnode.SelectedImageIndex = SelectedUnknownIcon;
                        break;
                }

                // Devices recorded as visible before the rebuild are made visible again, which
                // expands their ancestors.
                if ( expanded.ContainsKey(device.DeviceID) && expanded[device.DeviceID] ) {
                    subnode.EnsureVisible();
                }

                // Comms state is queried only for complex devices, unless
                // ShowCommsLostInAllChildren is on. CommsLost then marks the device's container,
                // or the device itself when it has none.
                if( (m_showCommsLostChildren || device.DeviceType == "PelviVel.Devices.Type.ComplexDevice") && GetCommsLostState( device.DeviceID ) ) {
                    CommsLost( device.DeviceID, true );
                }

			} else {
				// Middle segment: creates a missing group node with group icons, then recurses one
				// level deeper. For "Site/Floor1/Cam3", index 0 finds or creates Site, index 1
				// Floor1, and index 2 places the device.
				if (subnode == null) {
					subnode = new DeviceNode(nodes[index]);
					current.Nodes.Add(subnode);
					subnode.ImageIndex = GroupIcon;
					subnode.SelectedImageIndex = SelectedGroupIcon;
				}
				AddDevice(nodes, index + 1, subnode, device, expanded);
			}
		}

        /// <summary>
        /// Records, depth first, whether each device node is currently visible, keyed by device ID.
        /// Group nodes are walked but not recorded.
        /// </summary>
        private void CheckExpanded(DeviceNode node, BoolTable table) {
            if (node.IsDevice) {
                table.Add(node.Device.DeviceID, node.IsVisible);
            }
            foreach (DeviceNode i in node.Nodes) {
                CheckExpanded(i, table);
            }
        }

        /// <summary>
        /// Adding or deleting a device always rebuilds the whole tree through RefreshDevices.
        /// </summary>
        protected override void OnDeviceAdded(RCTargetEventArgs e) {
            RefreshDevices();
            base.OnDeviceAdded(e);
        }

        protected override void OnDeviceDeleted(RCTargetEventArgs e) {
            RefreshDevices();
            base.OnDeviceDeleted(e);
        }

        /// <summary>
        /// During a multi-device move, the refresh is skipped so the tree is not rebuilt after
        /// every single rename in the chain.
        /// </summary>
        protected override void OnDeviceUpdated(RCTargetEventArgs e) {
            if(!m_multiMove) RefreshDevices();
            base.OnDeviceUpdated(e);
        }

		/// <summary>
		/// Rebuilds the tree below the root. Visibility is captured before Clear, since clearing
		/// discards the nodes it is read from. A failure part way is passed to HandleException,
		/// which may leave a partly built tree, and layout is resumed in every case.
		/// </summary>
		protected override void OnDeviceListUpdated(RCDevice[] devs) {

            m_treeView.SuspendLayout();
            BoolTable expanded = new BoolTable();
            CheckExpanded(m_deviceRoot, expanded);
            try {
                m_deviceRoot.Nodes.Clear();
                for (int i = 0; i < devs.Length; i++) {
                    string name = devs[i].FullName;
                    // Each full name is split on '/', so "Site/Floor1/Cam3" gives three segments,
                    // the last naming the device.
                    string[] nodes = name.Split('/');
                    AddDevice(nodes, 0, m_deviceRoot, devs[i], expanded);
                }
            }
            catch (Exception ex) {
                HandleException(ex, false);
            }
            finally {
                m_treeView.ResumeLayout();
            }	
		}
		#endregion

		#region Extra events

		/// <summary>
		/// Starts a drag only for device nodes; groups cannot be dragged. The data carries the
		/// device and a drag operation, and that operation is cached on the device as a parameter,
		/// so later drags reuse the first one created (Live, or Playback when PlaybackMode is on).
		/// </summary>
		private void OnTreeItemDrag(object sender, ItemDragEventArgs e) {

			DeviceNode node = e.Item as DeviceNode;
			if (node != null) {
                m_treeView.SelectedNode = node;
				if (node.IsDevice) {
                    DataObject data = new DataObject();
                    data.SetData(typeof(RCDevice), node.Device);

                    RCParam p = node.Device.GetParam(RCDevConst.Params.AssociatedDragOperation);
                    if (p == null) {
                        RCDragOperation drg = new RCDragOperation(PlaybackMode ? RCDragOperation.DragOp.Playback : RCDragOperation.DragOp.Live);
                        drg.AddTarget(new RCDragTarget(node.Device));
                        p = new RCParam(RCDevConst.Params.AssociatedDragOperation, drg);
                        node.Device[RCDevConst.Params.AssociatedDragOperation] = p;
                    }
                    data.SetData(typeof(RCDragOperation), p.AsObject);

					// Recorded before DoDragDrop, because DoDragDrop does not return until the
					// drop is done, and the drag-over and drop handlers read this field meanwhile.
					m_dragNode = node;
                    m_treeView.DoDragDrop(data, DragDropEffects.Move);
				}
			}
		}

		/// <summary>
		/// Drag event coordinates are screen coordinates, so they are converted to tree client
		/// coordinates before hit-testing.
		/// </summary>
		private DeviceNode GetNodeAtScreen(int x, int y) {
			Point pt = new Point(x, y);
			pt = m_treeView.PointToClient(pt);
			return m_treeView.GetNodeAt(pt) as DeviceNode;
		}

		/// <summary>
		/// Allows a drop only when updates are permitted, rearranging is on, and the drag started
		/// in this tree. The target must also change the dragged node's parent: a group that is not
		/// its current parent, or a device that is not one of its siblings.
		/// </summary>
		private void OnTreeDragOver(object sender, DragEventArgs e) {
			bool allowDrop = false;
			if (CanUpdateDevices && m_canRearrange && m_dragNode != null) {
				DeviceNode parent = GetNodeAtScreen(e.X, e.Y);
                bool UnderComplex = false;
                DeviceNode n = parent;
                // Walks from the node under the pointer up to the root, stopping at the first
                // complex device; that node itself counts. When the loop stops early, n is left on
                // that complex device.
                for( ; n != null; n = n.Parent as DeviceNode ) {
                    if ( n.IsDevice && n.Device.DeviceType == "PelviVel.Devices.Type.ComplexDevice" ) {
                        UnderComplex = true;
                        break;
                    }
                }

                if (parent != null) {
					if ((parent.IsGroup && m_dragNode.Parent != parent) ||
                        (parent.IsDevice && m_dragNode.Parent != parent.Parent) ) {

                        // Inside a complex device, a drop is allowed only when that complex device
                        // is the dragged device's container, so devices cannot be moved into
                        // another device's complex.
                        if ( !UnderComplex || n.Device.DeviceID == m_dragNode.Device.ContainerID ) {
						    allowDrop = true;
					    }
					}
                }
			}	

			if (allowDrop) {
				e.Effect = e.AllowedEffect;
			}
			else {
				e.Effect = DragDropEffects.None;
			}
		}

		/// <summary>
		/// Moves the dragged device under the drop target by sending a renamed copy to the client;
		/// the tree is rebuilt later from the resulting update events. m_dragNode is cleared
		/// whichever way this method exits.
		/// </summary>
		private void OnTreeDragDrop(object sender, DragEventArgs e) {
            try {
                if (!CanUpdateDevices || m_dragNode == null || !m_canRearrange) {
                    return;
                }

                DeviceNode parent = GetNodeAtScreen(e.X, e.Y);
                if (parent == null) {
                    return;
                }
                // Dropping on an ordinary device means its parent group. A complex device stays
                // the target, so devices can sit under it.
                if (parent.IsDevice && parent.Device.DeviceType != "PelviVel.Devices.Type.ComplexDevice" ) {
                    parent = parent.Parent as DeviceNode;
                }
                if (m_dragNode.Parent == parent) {
                    return;
                }
                // FullPath starts with the root text, which is stripped. With root "Devices" and
                // target "Devices/Site/Floor1", the name becomes "/Site/Floor1/Cam3" and then
                // "Site/Floor1/Cam3". Dropping on the root gives "/Cam3", then "Cam3".
                string name = parent.FullPath;
                TreeNode checkNode = parent;
                while (checkNode.Parent != null) {
                    checkNode = checkNode.Parent;
                }
                name = name.Substring(checkNode.Text.Length);
                name += "/" + m_dragNode.Device.Name;
                
                if (name.StartsWith("/")) {
                    name = name.Substring(1);
                }
                RCDevice newDeviceInfo = new RCDevice(m_dragNode.Device, name, m_dragNode.Device.Description);

                // Descendant devices take the new prefix by string replacement of the old full
                // name. "Old/Cam3/Lens" becomes "Site/Floor1/Cam3/Lens" when "Old/Cam3" moves to
                // "Site/Floor1/Cam3".
                List<RCDevice> subDevices = new List<RCDevice>();
                GetSubDevices(m_dragNode, subDevices);

                for (int i = 0; i < subDevices.Count; i++) {
                    string subName = subDevices[i].FullName;
                    subName = subName.Replace(m_dragNode.Device.FullName, name);
                    subDevices[i] = new RCDevice(subDevices[i], subName, subDevices[i].Description);
                }

                // Only the moved device is sent here; its descendants travel as the async state
                // and are sent one at a time by OnDeviceMoved.
                if (subDevices.Count > 0) m_multiMove = true;

                DeviceClient.BeginUpdateDevice(newDeviceInfo, OnDeviceMoved, subDevices);
            }
            finally {
                m_dragNode = null;
            }

		}

        /// <summary>
        /// Collects, depth first, the devices of every node below parent, passing through groups. A
        /// null parent adds nothing, which CommsLost relies on when no node is found.
        /// </summary>
        private void GetSubDevices(DeviceNode parent, List<RCDevice> devices) {
            if (parent == null) return;
            foreach (DeviceNode d in parent.Nodes) {
                if (d.IsDevice) {
                    devices.Add(d.Device);
                }

				GetSubDevices(d, devices);
            }
        }

        /// <summary>
        /// Completion callback for each move in the chain; it is marshalled to the UI thread
        /// without blocking. Each call ends the finished update and starts the next queued one with
        /// the shortened list.
        /// </summary>
        private void OnDeviceMoved(IAsyncResult asyncResult) {

            if (InvokeRequired) {
                BeginInvoke(new AsyncCallback(OnDeviceMoved), asyncResult);
                return;
            }

            try {
                DeviceClient.EndUpdateDevice(asyncResult);
                List<RCDevice> remainingDevices = asyncResult.AsyncState as List<RCDevice>;

                // The flag is cleared before the last queued update is sent, so that update's
                // event refreshes the tree. With two descendants: count 2 keeps it set, count 1
                // clears it and sends the last, count 0 ends the chain.
                if (remainingDevices.Count <= 1) m_multiMove = false;

                if (remainingDevices.Count > 0) {
                    RCDevice next = remainingDevices[0];
                    remainingDevices.RemoveAt(0);

			        DeviceClient.BeginUpdateDevice(next, OnDeviceMoved, remainingDevices);
                }
            }
            catch {
                RefreshDevices();
                m_multiMove = false;
            }
        }

		/// <summary>
		/// Raised only while a device node is selected; double-clicking a group raises nothing.
		/// </summary>
		private void OnTreeDoubleClick(object sender, EventArgs e) {
			if (SelectedDevice != null) {
				CallEventAsync(DeviceDoubleClickedEvent, new RCTargetEventArgs(SelectedDevice));
			}
		}

        /// <summary>
        /// A right-button click raises DeviceRightClicked; any other button raises DeviceClicked.
        /// Group nodes raise neither.
        /// </summary>
        private void OnNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e) {
            RCDevice device = (e.Node as DeviceNode).Device;
            if (device != null) {
                string evt = DeviceClickedEvent;
                if (e.Button == MouseButtons.Right) evt = DeviceRightClickedEvent;
                CallEventAsync(evt, new RCTargetEventArgs(device) );
            } 
        }

        /// <summary>
        /// Resolves the ID through the client to the device's full name, then walks the tree by
        /// that path. An empty ID, or one the client does not resolve, yields null.
        /// </summary>
        private DeviceNode FindNode(string deviceID) {
            if (string.IsNullOrEmpty(deviceID)) return null;
            return FindNode( DeviceClient.GetDeviceInfo(deviceID) );
        }

		private DeviceNode FindNode(RCDevice device) {
            if (device == null) return null;
            return FindNode(device.FullName, device.DeviceType);
		}

        /// <summary>
        /// Follows the '/'-separated path from the root one level per segment, taking the first
        /// child with matching text, and returns null at the first missing segment. The type is
        /// checked only for null and is not used to match.
        /// </summary>
        private DeviceNode FindNode(string location, string type) {
            if (location == null || type == null) return null;
            DeviceNode current = null; 
            
            current = m_deviceRoot;
            string[] nodes = location.Split('/');

            for (int i = 0; i < nodes.Length; i++) {
                bool found = false;
                foreach (DeviceNode node in current.Nodes) {
                    if (node.Text == nodes[i]) {
                        current = node;
                        found = true;
                        break;
                    }
                }
                if (!found) return null;
            }

            return current;
        }

		/// <summary>
		/// Selections made by code report TreeViewAction.Unknown and raise nothing; user selections
		/// raise DeviceSelected when a device is selected, and then either RootSelected or
		/// LocationSelected.
		/// </summary>
		private void OnSelected(object sender, TreeViewEventArgs e) {
            if (e.Action == TreeViewAction.Unknown) return;

            DeviceNode node = m_treeView.SelectedNode as DeviceNode;

            if (SelectedDevice != null) {
                CallEventAsync(DeviceSelectedEvent, new EventArgs());
            }

            if (node == m_deviceRoot) {
                CallEventAsync(RootSelectedEvent, new EventArgs());
            }
            else {
                CallEventAsync(LocationSelectedEvent, new EventArgs());
            }
		}

		/// <summary>
		/// Signature shared by the client event handlers, so each handler can re-invoke itself on
		/// the UI thread.
		/// </summary>
		private delegate void EventDelegate(object o, RCDevClientEventArgs args);

		/// <summary>
		/// Runs synchronously on the UI thread through Invoke, then switches the output's icons
		/// between the set and normal pair according to the state read from the output service.
		/// </summary>
		private void OnOutputUpdated(object o, RCDevClientEventArgs args) {

            if ( InvokeRequired ) {
                Invoke(new EventDelegate(OnOutputUpdated), o, args);
                return;
            }

            TreeNode node = FindNode(args.DeviceID);
            if (node == null) return;
            
            if( GetOutputState(args.DeviceID) ) {
                SetOutputSet(node);
            } else {
			    node.ImageIndex = OutputIcon;
			    node.SelectedImageIndex = SelectedOutputIcon;
            }
		}

        /// <summary>
        /// Uses the set-state output images when present. The normal icon falls back to the plain
        /// output image and then the unknown icon; the selected icon falls back to the set-state
        /// image and then the selected unknown icon.
        /// </summary>
        private void SetOutputSet(TreeNode node) {
            if(m_imageList.ItemIndex("PelviVel.Devices.Images.OutputSet") > -1) {
                node.ImageIndex = m_imageList.ItemIndex("PelviVel.Devices.Images.OutputSet");
            } else if(m_imageList.ItemIndex("PelviVel.Devices.Images.Output") > -1) {
                node.ImageIndex = m_imageList.ItemIndex("PelviVel.Devices.Images.Output");
            } else {
                node.ImageIndex = UnknownIcon;
            }

            if(m_imageList.ItemIndex("PelviVel.Devices.Images.OutputSetSelected") > -1) {
                node.SelectedImageIndex = m_imageList.ItemIndex("PelviVel.Devices.Images.OutputSetSelected");
            } else if(m_imageList.ItemIndex("PelviVel.Devices.Images.OutputSet") > -1) {
                node.SelectedImageIndex = m_imageList.ItemIndex("PelviVel.Devices.Images.OutputSet");
            } else {
                node.SelectedImageIndex = SelectedUnknownIcon;
            }
        }

        /// <summary>
        /// Both comms handlers marshal to the UI thread and call CommsLost, with true on loss and
        /// false on restore.
        /// </summary>
        private void OnCommsLost(object o, RCDevClientEventArgs args) {
            if ( InvokeRequired ) {
                Invoke(new EventDelegate(OnCommsLost), o, args);
                return;
            }
            CommsLost(args.DeviceID, true);
        }

        private void OnCommsRestored(object o, RCDevClientEventArgs args) {
            if ( InvokeRequired ) {
                Invoke(new EventDelegate(OnCommsRestored), o, args);
                return;
            }
            CommsLost(args.DeviceID, false);
        }

        /// <summary>
        /// Applies the comms state to the device's container, or to the device itself when it has
        /// none, so a loss reported by one part of a complex device marks the whole complex device.
        /// </summary>
        private void CommsLost(string deviceID, bool lost) {
            if ( string.IsNullOrEmpty(deviceID) ) return;

            // GetDeviceInfo returns null for a device the client does not know, and then nothing
            // is updated.
            RCDevice info = DeviceClient.GetDeviceInfo(deviceID);
            if (info == null) return;
            string parentID = info.ContainerID;
            if( string.IsNullOrEmpty(parentID)) {
                parentID = deviceID;
            }

            if(!string.IsNullOrEmpty(parentID)) {
                List<string> IDs = new List<string>( new string[] {parentID} );

                // Camera and output devices below the container are added too. Other descendant
                // types keep their icons.
                if (m_showCommsLostChildren) {
                    List<RCDevice> children = new List<RCDevice>();
                    GetSubDevices( FindNode( parentID ), children );

                    foreach (RCDevice device in children) {
                        if( device.DeviceType == "PelviVel.Devices.Type.Camera" || device.DeviceType == "PelviVel.Devices.Type.Output") {
                            IDs.Add(device.DeviceID);
                        }
                    }
                }

                foreach (string id in IDs) {
                    DeviceNode d = FindNode(id);
                    // Stops at the first ID with no node in the tree, leaving the remaining IDs
                    // unchanged.
                    if ( d == null ) return;
                    SetCommsLost(d, lost);
                }

            }
        }

        private delegate void SetCommsLostDelegate(DeviceNode node, bool state);

        /// <summary>
        /// With state true, camera, complex and output nodes switch to their comms-lost images when
        /// those exist. The selected image falls back to the comms-lost image and then the normal
        /// selected icon. With state false, their normal icons return, and an output re-reads its
        /// set state. Other device types and group nodes are untouched.
        /// </summary>
        private void SetCommsLost(DeviceNode node, bool state) {
            if (InvokeRequired) {
                Invoke(new SetCommsLostDelegate(SetCommsLost), node, state);
                return;
            }

            if (node.Device == null) return;

            if (state) {
                //comms is lost
                switch (node.Device.DeviceType) {
                    case "PelviVel.Devices.Type.Camera" :
                        if (m_imageList.ItemIndex("PelviVel.Devices.Images.CameraCommsLost") > -1) {
                            node.ImageIndex = m_imageList.ItemIndex("PelviVel.Devices.Images.CameraCommsLost");
                        } else {
                            node.ImageIndex = CameraIcon;
                        }
                        if (m_imageList.ItemIndex("PelviVel.Devices.Images.CameraCommsLostSelected") > -1) {
                            node.SelectedImageIndex = m_imageList.ItemIndex("PelviVel.Devices.Images.CameraCommsLostSelected");
                        } else if (m_imageList.ItemIndex("PelviVel.Devices.Images.CameraCommsLost") > -1) {
                            node.SelectedImageIndex = m_imageList.ItemIndex("PelviVel.Devices.Images.CameraCommsLost");
                        } else {
                            node.SelectedImageIndex = SelectedCameraIcon;
                        }
                        break;
                    case "PelviVel.Devices.Type.ComplexDevice":
                        if (m_imageList.ItemIndex("PelviVel.Devices.Images.ComplexDeviceCommsLost") > -1) {
                            node.ImageIndex = m_imageList.ItemIndex("PelviVel.Devices.Images.ComplexDeviceCommsLost");
                        } else {
                            node.ImageIndex = ComplexDeviceIcon;
                        }
                        if (m_imageList.ItemIndex("PelviVel.Devices.Images.ComplexDeviceCommsLostSelected") > -1) {
                            node.SelectedImageIndex = m_imageList.ItemIndex("PelviVel.Devices.Images.ComplexDeviceCommsLostSelected");
                        } else if (m_imageList.ItemIndex("PelviVel.Devices.Images.ComplexDeviceCommsLost") > -1) {
                            node.SelectedImageIndex = m_imageList.ItemIndex("PelviVel.Devices.Images.ComplexDeviceCommsLost");
                        } else {
                            node.SelectedImageIndex = SelectedComplexDeviceIcon;
                        }
                        break;
                    case "PelviVel.Devices.Type.Output":
                        if (m_imageList.ItemIndex("PelviVel.Devices.Images.OutputCommsLost") > -1) {
                            node.ImageIndex = m_imageList.ItemIndex("PelviVel.Devices.Images.OutputCommsLost");
                        } else {
                            node.ImageIndex = OutputIcon;
                        }
                        if (m_imageList.ItemIndex("PelviVel.Devices.Images.OutputCommsLostSelected") > -1) {
                            node.SelectedImageIndex = m_imageList.ItemIndex("PelviVel.Devices.Images.OutputCommsLostSelected");
                        } else if (m_imageList.ItemIndex("PelviVel.Devices.Images.OutputCommsLost") > -1) {
                            node.SelectedImageIndex = m_imageList.ItemIndex("PelviVel.Devices.Images.OutputCommsLost");
                        } else {
                            node.SelectedImageIndex = SelectedOutputIcon;
                        }
                        break;
                }
            }
            else {

                switch (node.Device.DeviceType) {
                    case "PelviVel.Devices.Type.Camera" :
                        node.ImageIndex = CameraIcon;
                        node.SelectedImageIndex = SelectedCameraIcon;
                        break;
                    case "PelviVel.Devices.Type.ComplexDevice":
                        node.ImageIndex = ComplexDeviceIcon;
                        node.SelectedImageIndex = SelectedComplexDeviceIcon;
                        break;
                    case "PelviVel.Devices.Type.Output":
                        if (GetOutputState(node.Device.DeviceID)) {
                            SetOutputSet(node);
                        } else {
                            node.ImageIndex = OutputIcon;
                            node.SelectedImageIndex = SelectedOutputIcon;
                        }
                        break;
                }

            }

        }

        /// <summary>
        /// Returns false without calling the service when no set-state output image exists, since
        /// the state could not be shown anyway. A missing service proxy, or any failure including a
        /// non-bool result, is logged and also gives false.
        /// </summary>
        private bool GetOutputState(string deviceID) {
            if( string.IsNullOrEmpty(deviceID) ) return false;

            if( m_imageList.ItemIndex("PelviVel.Devices.Images.OutputSet") < 0
                && m_imageList.ItemIndex("PelviVel.Devices.Images.OutputSetSelected") < 0 ) {
                    return false;
            }

            bool ret = false;
            try {
                IRCNetServiceProxy proxy = Client.GetService(deviceID, "IRCOutputService");
                if( proxy != null ) {
                    ret = (bool)proxy.Execute("GetOutput", deviceID);
                }
            } catch( Exception ex ) {
                LOG.WARN(true, "Encountered a problem while retrieving outputservice for device {0}: {1}", deviceID, ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// True only when the state service reports the device as not connected. When none of the
        /// three comms-lost images exists, it returns false without a call, and failures are logged
        /// and give false.
        /// </summary>
        private bool GetCommsLostState(string deviceID) {
            if( string.IsNullOrEmpty(deviceID) ) return false;
            if( m_imageList.ItemIndex("PelviVel.Devices.Images.CameraCommsLost") < 0
                && m_imageList.ItemIndex("PelviVel.Devices.Images.OutputCommsLost") < 0
                && m_imageList.ItemIndex("PelviVel.Devices.Images.ComplexDeviceCommsLost") < 0 ) {
                    return false;
            }
            
            bool ret = false;
            try {
                IRCNetServiceProxy proxy = Client.GetService(deviceID, "IRCStateService");
                if( proxy != null ) {
                    ret = !(bool)proxy.Execute("GetState", "PelviVel.Devices.States.Connected");
                }
            } catch ( Exception ex ) {
                LOG.WARN(true, "Encountered a problem while retrieving stateservice for device {0}: {1}", deviceID, ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// An explicitly set index wins; otherwise the named selected image is used, then the named
        /// alternative. The result is negative when neither name exists. For example, oldIndex -1,
        /// "CameraSelected" absent and "Camera" at 4 returns 4.
        /// </summary>
        private int GetSelectedImage(int oldIndex, string selectedImage, string alternativeImage) {
            if(oldIndex > -1) {
                return oldIndex;
            } else if(m_imageList.ItemIndex(selectedImage) > -1) {
                return m_imageList.ItemIndex(selectedImage);
            } else {
                return m_imageList.ItemIndex(alternativeImage);
            }
        }


		#endregion

		#region Events mapping

		/// <summary>
		/// Client event subscriptions are dropped before the tree is cleared, so no late event
		/// updates nodes after logout. Nothing is done once the control is disposed or disposing.
		/// </summary>
		protected override void OnLoggedOut(EventArgs e) {
			if (IsDisposed || Disposing) return;

            if (DeviceClient != null) {
                DeviceClient.OutputUpdated -= OnOutputUpdated;
                DeviceClient.CommsLost -= OnCommsLost;
                DeviceClient.CommsRestored -= OnCommsRestored;
            }

			if (Client != null) {
				m_deviceRoot.Nodes.Clear();
			}
			base.OnLoggedOut(e);
		}

		/// <summary>
		/// Refreshes first, then subscribes to output and comms events for the new session.
		/// </summary>
		protected override void OnLoggedIn(EventArgs e) {
			RefreshDevices();
            if (DeviceClient != null) {
                DeviceClient.OutputUpdated += OnOutputUpdated;
                DeviceClient.CommsLost += OnCommsLost;
                DeviceClient.CommsRestored += OnCommsRestored;
            }
			base.OnLoggedIn(e);
		}
        #endregion

        #region Methods

        /// <summary>
        /// Public entry point for a full reload, handed straight to the base control.
        /// </summary>
        public void RefreshDevices() {
			base.RefreshDevices();
        }

		public void SelectRootNode() {
			m_treeView.SelectedNode = m_treeView.Nodes[0];
		}

        #endregion

        #region Properties

        /// <summary>
        /// Stored in the device query as WithRecordings; it also chooses Playback or Live for drag
        /// operations. The setter creates a query when none exists and assigns the query back
        /// through DeviceQuery even when the same instance was changed.
        /// </summary>
        [Browsable(true), Category("Filters"), DefaultValue(false)]
		public bool PlaybackMode {
			get { 
                return (DeviceQuery != null) ? DeviceQuery.WithRecordings : false;
			}
            set {
                RCDeviceQuery q = DeviceQuery;
                if( q == null ) q = new RCDeviceQuery();
                q.WithRecordings = value;
                DeviceQuery = q;
            }
		}

		[Browsable(true), Category("Behavior"), DefaultValue(true)]
		public bool HideSelection {
			get { return m_treeView.HideSelection; }
			set { m_treeView.HideSelection = value; }
		}

		/// <summary>
		/// Device type filter kept in the device query; with no query, the getter returns null.
		/// </summary>
		[Browsable(true), Category("Filters"), DefaultValue(null)]
		public string[] FilterDeviceTypes {
			get {
                return (DeviceQuery != null) ? DeviceQuery.DeviceTypes : null;
			}
            set {
                RCDeviceQuery q = DeviceQuery;
                if( q == null ) q = new RCDeviceQuery();
                q.DeviceTypes = value;
                DeviceQuery = q;
            }
		}

        [Browsable(true), Category("Filters"), DefaultValue(null)]
        public string[] FilterDeviceSubTypes  {
            get { return (SubTypeFilter!=null) ? SubTypeFilter:null;}
            // The setter stores a copy of the array, so later changes to the caller's array do not
            // alter the filter. The getter hands back the stored array itself.
            set { SubTypeFilter = (value != null) ? value.Clone() as string[] : null; }
        }

        [Browsable(true), Category("Behavior"), DefaultValue(true)] 
        public bool ShowDescriptions{
            get { return m_showDescriptions; }
            set { m_showDescriptions = value;}
        }

        [Browsable(true), Category("Behavior"), DefaultValue(true)]
        public bool CanRearrange {
            get { return m_canRearrange; }
            set { m_canRearrange = value; }
        }

        /// <summary>
        /// False when there is no device client; it gates both drag-over feedback and drops.
        /// </summary>
        [Browsable(false)]
        public bool CanUpdateDevices {
            get { return (DeviceClient != null) && DeviceClient.CanUpdateDevice; }
        }

        /// <summary>
        /// Text of the root node, which is also the first element of every FullPath and is stripped
        /// from it when paths are turned back into names.
        /// </summary>
        [Browsable(true), Category("Appearance"), DefaultValue("Devices"), Localizable(true)]
        public string RootName {
            get { return m_deviceRoot.Text; }
            set { m_deviceRoot.Text = value; }
        }

        [Browsable(false)]
        public RCDevice SelectedDevice {
            get{
                DeviceNode node = m_treeView.SelectedNode as DeviceNode;
                if (node != null) {
                    return node.Device;
                }
                return null;
            }
            // Selects the node matching the device's full name, or clears the selection when none
            // matches or value is null. This programmatic selection raises no selection events.
            set{
                m_treeView.SelectedNode = FindNode(value);
                if (m_treeView.SelectedNode != null) {
                    m_treeView.SelectedNode.EnsureVisible();
                }
            }
        }

        [Browsable(false)]
        public string SelectedLocation {
            get {
                DeviceNode node = m_treeView.SelectedNode as DeviceNode;
                if (node != null && node != m_deviceRoot) {
                    // Strips the root text and its separator. With root "Devices" and node path
                    // "Devices/Site/Cam1", the result is "Site/Cam1"; the root or no selection
                    // gives an empty string.
                    return node.FullPath.Substring(RootName.Length + 1);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// BackColor and AllowDrop are applied to both this control and the inner tree, which fills
        /// it.
        /// </summary>
        [Browsable(true), Category("Appearance")]
        public override Color BackColor {
            get { return base.BackColor; }
            set {
                base.BackColor = value;
                m_treeView.BackColor = value;
            }
        }

        [Browsable(true), Category("Behavior")]
        public override bool AllowDrop {
            get { return base.AllowDrop; }
            set { 
                base.AllowDrop = value; 
                m_treeView.AllowDrop = value;
            }
        }
        #endregion

        #region Methods

        public void ExpandAll() {
			m_treeView.ExpandAll();
		}

		public void ExpandRoot() {
			m_treeView.Nodes[0].Expand();
		}

		public void CollapseAll() {
			m_treeView.CollapseAll();
		}
		#endregion

		#region Properties

		/// <summary>
		/// The tree always uses the wrapper's image list, so index lookups by name and the indexes
		/// drawn by the tree refer to the same images.
		/// </summary>
		[Browsable(true), Category("Icons")]
		[Editor("System.Windows.Forms.Design.ImageListEditor", typeof(UITypeEditor))]
		[TypeConverter("System.Windows.Forms.Design.ImageListEditor")]
		public ImageList ImageList {
			get { return m_imageList.ImageList; }
			set {
				m_imageList.ImageList = value;
				m_treeView.ImageList = m_imageList.ImageList;
			}
		}
 
		/// <summary>
		/// Loads the named image entries, then gives the root its "TreeRoot" images when they
		/// exist; the selected root image falls back to the unselected one. Icons already assigned
		/// to other nodes keep their old indexes until the next rebuild.
		/// </summary>
		public List<RCImageListItem> ImageListItems {
			set {
                m_imageList.ImageListItems = value;

				int groupRootIndex = m_imageList.ItemIndex("PelviVel.Devices.Images.TreeRoot");
				if (groupRootIndex > -1) {
					m_deviceRoot.ImageIndex = groupRootIndex;
				}
				int groupRootSelIndex = m_imageList.ItemIndex("PelviVel.Devices.Images.TreeRootSelected");
				if (groupRootSelIndex > -1) {
					m_deviceRoot.SelectedImageIndex = groupRootSelIndex;
				} else if(groupRootIndex > -1) {
                    m_deviceRoot.SelectedImageIndex = groupRootIndex;
                }

                m_treeView.ImageList = m_imageList.ImageList;
			}
		}
		
		public IContainer ImageListContainer {
			set { m_imageList.Container = value; }
		}

        [Browsable(true), DefaultValue(false)]
        public bool ShowCommsLostInAllChildren {
            get { return m_showCommsLostChildren; }
            set { m_showCommsLostChildren = value; }
        }

		/// <summary>
		/// Each icon property returns its explicit index when one is set (above -1), otherwise the
		/// index of the matching named image, which is negative when that image is absent.
		/// </summary>
		[Browsable(true), Category("Icons"), DefaultValue(-1)]
		[Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(UITypeEditor))]
		[TypeConverter(typeof(ImageIndexConverter))]
		public int GroupIcon {
			get {
				if (m_groupImageIndex > -1) return m_groupImageIndex;
				return m_imageList.ItemIndex("PelviVel.Devices.Images.Group");
			}
			set {
				m_groupImageIndex = value;
			}
		}

		[Browsable(true), Category("Icons"), DefaultValue(-1)] 
		[Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(UITypeEditor))]
		[TypeConverter(typeof(ImageIndexConverter))]
		public int SelectedGroupIcon {
			get {
                return GetSelectedImage(m_groupSelImageIndex, "PelviVel.Devices.Images.GroupSelected", "PelviVel.Devices.Images.Group");
			}
			set {
				m_groupSelImageIndex = value;
			}
		}

		[Browsable(true), Category("Icons"), DefaultValue(-1)] 
		[Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(UITypeEditor))]
		[TypeConverter(typeof(ImageIndexConverter))]
		public int CameraIcon {
			get {
				if (m_camIndex > -1) return m_camIndex;
				return m_imageList.ItemIndex("PelviVel.Devices.Images.Camera");
			}
			set {
				m_camIndex = value;
			}
		}

		[Browsable(true), Category("Icons"), DefaultValue(-1)]
		[Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(UITypeEditor))]
		[TypeConverter(typeof(ImageIndexConverter))]
		public int SelectedCameraIcon {
			get {
                return GetSelectedImage(m_camSelIndex, "PelviVel.Devices.Images.CameraSelected", "PelviVel.Devices.Images.Camera");
			}
			set {
				m_camSelIndex = value;
			}
		}

		[Browsable(true), Category("Icons"), DefaultValue(-1)] 
		[Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(UITypeEditor))]
		[TypeConverter(typeof(ImageIndexConverter))]
		public int TriggerIcon {
			get {
				if (m_trigIndex > -1) return m_trigIndex;
				return m_imageList.ItemIndex("PelviVel.Devices.Images.Trigger");
			}
			set {
				m_trigIndex = value;
			}
		}

		[Browsable(true), Category("Icons"), DefaultValue(-1)]
		[Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(UITypeEditor))]
		[TypeConverter(typeof(ImageIndexConverter))]
		public int SelectedTriggerIcon {
			get {
                return GetSelectedImage(m_trigSelIndex, "PelviVel.Devices.Images.TriggerSelected", "PelviVel.Devices.Images.Trigger");
			}
			set {
				m_trigSelIndex = value;
			}
		}


		[Browsable(true), Category("Icons"), DefaultValue(-1)]
		[Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(UITypeEditor))]
		[TypeConverter(typeof(ImageIndexConverter))]
		public int ComplexDeviceIcon {
			get {
				if (m_complexIndex > -1) return m_complexIndex;
				return m_imageList.ItemIndex("PelviVel.Devices.Images.ComplexDevice");
			}
			set {
				m_complexIndex = value;
			}
		}

		[Browsable(true), Category("Icons"), DefaultValue(-1)]
		[Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(UITypeEditor))]
		[TypeConverter(typeof(ImageIndexConverter))]
		public int SelectedComplexDeviceIcon {
			get {
                return GetSelectedImage(m_complexSelIndex, "PelviVel.Devices.Images.ComplexDevice", "PelviVel.Devices.Images.ComplexDevice");
			}
			set {
				m_complexSelIndex = value;
			}
		}

		/// <summary>
		/// Root icons read and write the root node directly rather than a stored field, so the
		/// image list setter may overwrite them.
		/// </summary>
		[Browsable(true), Category("Icons"), DefaultValue(-1)]
		[Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(UITypeEditor))]
		[TypeConverter(typeof(ImageIndexConverter))]
		public int SelectedRootIcon {
			get {
				return m_deviceRoot.SelectedImageIndex;
			}
			set {
				m_deviceRoot.SelectedImageIndex = value;
			}
		}

		[Browsable(true), Category("Icons"), DefaultValue(-1)]
		[Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(UITypeEditor))]
		[TypeConverter(typeof(ImageIndexConverter))]
		public int RootIcon {
			get { return m_deviceRoot.ImageIndex; }
			set { m_deviceRoot.ImageIndex = value; }
		}

		[Browsable(true), Category("Icons"), DefaultValue(-1)]
		[Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(UITypeEditor))]
		[TypeConverter(typeof(ImageIndexConverter))]
		public int SelectedPtzIcon {
			get {
                return GetSelectedImage(m_ptzSelIndex, "PelviVel.Devices.Images.PtzSelected", "PelviVel.Devices.Images.Ptz");
			}
			set {
				m_ptzSelIndex = value;
			}
		}

		[Browsable(true), Category("Icons"), DefaultValue(-1)]
		[Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(UITypeEditor))]
		[TypeConverter(typeof(ImageIndexConverter))]
		public int PtzIcon {
			get {
				if (m_ptzIndex > -1) return m_ptzIndex;
				return m_imageList.ItemIndex("PelviVel.Devices.Images.Ptz");
			}
			set {
				m_ptzIndex = value;
			}
		}

		[Browsable(true), Category("Icons"), DefaultValue(-1)]
		[Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(UITypeEditor))]
		[TypeConverter(typeof(ImageIndexConverter))]
		public int SelectedMonitorIcon {
			get {
                return GetSelectedImage(m_monitorSelIndex, "PelviVel.Devices.Images.MonitorSelected", "PelviVel.Devices.Images.Monitor");
			}
			set {
				m_monitorSelIndex = value;
			}
		}

		[Browsable(true), Category("Icons"), DefaultValue(-1)]
		[Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(UITypeEditor))]
		[TypeConverter(typeof(ImageIndexConverter))]
		public int MonitorIcon {
			get {
				if (m_monitorIndex > -1) return m_monitorIndex;
				return m_imageList.ItemIndex("PelviVel.Devices.Images.Monitor");
			}
			set {
				m_monitorIndex = value;
			}
		}

		[Browsable(true), Category("Icons"), DefaultValue(-1)]
		[Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(UITypeEditor))]
		[TypeConverter(typeof(ImageIndexConverter))]
		public int EventSourceIcon {
			get {
				if (m_evtSourceIndex > -1) return m_evtSourceIndex;
				return m_imageList.ItemIndex("PelviVel.Devices.Images.EventSource");
			}
			set {
				m_evtSourceIndex = value;
			}
		}

		[Browsable(true), Category("Icons"), DefaultValue(-1)]
		[Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(UITypeEditor))]
		[TypeConverter(typeof(ImageIndexConverter))]
		public int SelectedEventSourceIcon {
			get {
                return GetSelectedImage(m_evtSourceSelIndex, "PelviVel.Devices.Images.EventSourceSelected", "PelviVel.Devices.Images.EventSource");
			}
			set {
				m_evtSourceSelIndex = value;
			}
		}

		[Browsable(true), Category("Icons"), DefaultValue(-1)]
		[Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(UITypeEditor))]
		[TypeConverter(typeof(ImageIndexConverter))]
		public int SelectedUnknownIcon {
			get {
                return GetSelectedImage(m_unknownSelIndex, "PelviVel.Devices.Images.UnknownSelected", "PelviVel.Devices.Images.Unknown");
			}
			set {
				m_unknownSelIndex = value;
			}
		}

		[Browsable(true), Category("Icons"), DefaultValue(-1)]
		[Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(UITypeEditor))]
		[TypeConverter(typeof(ImageIndexConverter))]
		public int UnknownIcon {
			get {
				if (m_unknownIndex > -1) return m_unknownIndex;
				return m_imageList.ItemIndex("PelviVel.Devices.Images.Unknown");
			}
			set {
				m_unknownIndex = value;
			}
		}

		/// <summary>
		/// Falls back from the explicit index to the named selected output image, then the plain
		/// output image, then the selected unknown icon.
		/// </summary>
		[Browsable(true), Category("Icons"), DefaultValue(-1)]
		[Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(UITypeEditor))]
		[TypeConverter(typeof(ImageIndexConverter))]
		public int SelectedOutputIcon {
			get {
				if (m_outputSelIndex > -1) return m_outputSelIndex;
				if (m_imageList.ItemIndex("PelviVel.Devices.Images.OutputSelected") > -1) return m_imageList.ItemIndex("PelviVel.Devices.Images.OutputSelected"); 
				if (m_imageList.ItemIndex("PelviVel.Devices.Images.Output") > -1) return m_imageList.ItemIndex("PelviVel.Devices.Images.Output");
				return SelectedUnknownIcon;
			}
			set {
				m_outputSelIndex = value;
			}
		}

		/// <summary>
		/// Falls back to the unknown icon when no output image exists, so an output node still
		/// shows an icon.
		/// </summary>
		[Browsable(true), Category("Icons"), DefaultValue(-1)] 
		[Editor("System.Windows.Forms.Design.ImageIndexEditor", typeof(UITypeEditor))]
		[TypeConverter(typeof(ImageIndexConverter))]
		public int OutputIcon {
			get {
				if (m_outputIndex > -1) return m_outputIndex;
				if (m_imageList.ItemIndex("PelviVel.Devices.Images.Output") > -1) return m_imageList.ItemIndex("PelviVel.Devices.Images.Output");
				return UnknownIcon;
			}
			set {
				m_outputIndex = value;
			}
		}
		#endregion

        #region Events

        /// <summary>
        /// Custom accessors store handlers under the key constants; CallEventAsync raises them by
        /// the same keys.
        /// </summary>
        [Browsable(true), Category("Devices")]
		public event EventHandler RootSelected {
			add { AddHandler(RootSelectedEvent, value); }
			remove { RemoveHandler(RootSelectedEvent, value); }
		}

        [Browsable(true), Category("Devices")]
		public event EventHandler LocationSelected {
			add { AddHandler(LocationSelectedEvent, value); }
			remove { RemoveHandler(LocationSelectedEvent, value); }
		}

		[Browsable(true), Category("Devices")]
		public event EventHandler DeviceSelected {
			add { AddHandler(DeviceSelectedEvent, value); }
			remove { RemoveHandler(DeviceSelectedEvent, value); }
		}

		[Browsable(true), Category("Devices")]
		public event RCTargetEventHandler DeviceClicked {
			add { AddHandler(DeviceClickedEvent, value); }
			remove { RemoveHandler(DeviceClickedEvent, value); }
		}

        [Browsable(true), Category("Devices")]
        public event RCTargetEventHandler DeviceRightClicked {
            add { AddHandler(DeviceRightClickedEvent, value); }
            remove { RemoveHandler(DeviceRightClickedEvent, value); }
        }

		[Browsable(true), Category("Devices")]
		public event RCTargetEventHandler DeviceDoubleClicked {
			add { AddHandler(DeviceDoubleClickedEvent, value); }
			remove { RemoveHandler(DeviceDoubleClickedEvent, value); }
		}
		#endregion

	}
}
