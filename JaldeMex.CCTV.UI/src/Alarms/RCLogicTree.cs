/*
 * Lets a user build an alarm logic expression as a tree and converts it to and from an RCLogic
 * descriptor. Operator nodes carry their RCLogicType in Tag, and event leaves carry a
 * "deviceID;eventID" key in Name. A tree is loaded from a descriptor, or from a device's complex
 * alarm logic parameter, through ParseLogicDesc. Reading LogicDescriptor first checks the tree
 * with ValidateLogic and then rebuilds an RCLogic with ParseLogicTree. Each edit or selection
 * change runs UpdateButtons, which recomputes which buttons are enabled and the m_canAddSource
 * flag, then raises Changed. Methods that touch the TreeView re-run themselves on the UI thread
 * through Invoke when called from another thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Resources;

using JaldeMex.CCTV;

namespace JaldeMex.CCTV.UI.Alarms
{
    public class RCLogicTree : RCDeviceControl
    {
        public RCLogicTree()
        {
            InitializeComponent();

            // force the imagelistsowner to be the right value
            m_logicTree.ImageList = m_imgListLogic;
        }

        [Browsable(true)]
        [Category("Behavior")]
        public ImageList LogicImageList
        {
            // There is no getter. A null value restores the built-in list. Any replacement list
            // must supply images at the indices the nodes use: the integer value of each
            // RCLogicType for operators, and 5 for event leaves.
            set
            {
                if (value != null)
                {
                    m_logicTree.ImageList = value;
                }
                else
                {
                    m_logicTree.ImageList = m_imgListLogic;
                }
            }
        }

        [Browsable(false)]
        public bool CanAddSource()
        {
            // Both checks must pass. UpdateButtons sets the flag for a selected BUFFER even when
            // it already holds an event, but VerifyCanAddSource refuses a BUFFER that has
            // children, so in that case the result is false.
            if (m_canAddSource == true)
            {
                if (VerifyCanAddSource(m_logicTree.SelectedNode) == true)
                {
                    return true;
                }
            }
            return false;
        }

        [Browsable(false)]
        public RCDevice LogicDevice
        {
            set
            {
                // set up the device
                // our goal is to get the logic descriptor and then the required things
                if (value != null)
                {
                    // A null device is ignored and the current tree stays. An extraction failure
                    // surfaces as a LogicTreeException.
                    InitializeTree(value);
                    // refresh the buttons
                    UpdateButtons();
                }
            }
        }

        [Browsable(false)]
        public RCLogic LogicDescriptor
        {
            set
            {
                // we can set what the logic descriptor will be ...
                if (value != null)
                {
                    InitializeTree(value);
                    // refresh the buttons
                    UpdateButtons();
                }
            }
            get
            {
                if (IsInDesign == true)
                {
                    return null;
                }

                // Outside design mode this never returns null. An empty or invalid tree throws
                // LogicTreeException instead.
                return GetLogicDescription();
            }
        }

        /// <summary>
        /// All three strings must be non-empty and the selected node must allow a source, otherwise
        /// a LogicTreeException is thrown.
        /// </summary>
        public void AddSource(string deviceID, string eventID, string deviceName)
        {
            // when clicked, add the alarm source if possible
            AddAlarmSource(deviceID, eventID, deviceName);
        }

        public void Clear()
        {
            // The cast selects the RCLogic overload, which empties the tree when given null.
            InitializeTree((RCLogic)null);
            UpdateButtons();
        }

        #region Methods

        #region private/static methods
        /// <summary>
        /// A null device yields null, which InitializeTree treats as an empty tree. Any exception
        /// from the parameter lookup or from deserialising its string is wrapped in a
        /// LogicTreeException.
        /// </summary>
        private static RCLogic ExtractLogicDescriptor(RCDevice rcDev)
        {
            RCLogic logDescriptor = null;
            if (rcDev != null)
            {
                try
                {
                    // alarmLogic is the param we want
                    RCParam param = rcDev["PelviVel.Devices.Param.ComplexAlarmLogic.String"];
                    logDescriptor = RCLogic.Deserialise(param.AsString);
                }
                catch (Exception ex)
                {
                    throw new LogicTreeException("Could not obtain logic information", ex);
                }
            }

            return logDescriptor;
        }

        /// <summary>
        /// Tag is the only marker of an operator: CreateLogicNode sets it, and element nodes leave
        /// it null.
        /// </summary>
        private static bool IsLogicOperator(TreeNode node)
        {
            if (node.Tag != null)
            {
                return true;
            }

            return false;
        }

        private static RCLogicType GetLogicOperatorType(TreeNode node)
        {
            if (node.Tag != null)
            {
                return (RCLogicType)node.Tag;
            }

            throw new LogicTreeException("Invalid Logical Operator Type");
        }

        /// <summary>
        /// Recurses depth first. Operator nodes become RCLogicOperator objects with their children
        /// in display order, and leaves become timed elements. The leaf's Name is split on ';', so
        /// "cam7;Motion" gives device "cam7" and event "Motion". A null root throws.
        /// </summary>
        private static RCLogic ParseLogicTree(TreeNode root)
        {
            if (root != null)
            {
                if (IsLogicOperator(root) == true)
                {
                    RCLogicType logOp = GetLogicOperatorType(root);
                    RCLogicOperator logDesc = new RCLogicOperator(logOp);
                    foreach (TreeNode child in root.Nodes)
                    {
                        logDesc.AddLogic(ParseLogicTree(child));
                    }
                    return logDesc;
                }
                else
                {
                    string[] id_event = ExtractDeviceInfo(root);
                    RCLogicTimedElement logElement = new RCLogicTimedElement(id_event[0], id_event[1]);
                    return logElement;
                }
            }

            throw new LogicTreeException("Root cannot be null");
        }

        private static TreeNode CreateLogicNode(RCLogicType logicType)
        {
            TreeNode opType = new TreeNode();
            opType.Name = logicType.ToString();
            opType.Tag = logicType;
            // The image index is the enum's integer value, so the image list order has to follow
            // RCLogicType numbering.
            opType.ImageIndex = opType.SelectedImageIndex = (int)logicType;
            return opType;
        }

        /// <summary>
        /// Does the reverse of ParseLogicTree. Any descriptor that is not an RCLogicOperator is
        /// built as an event leaf. A null descriptor returns a null node.
        /// </summary>
        private TreeNode ParseLogicDesc(RCLogic logicDesc)
        {
            TreeNode node = null;
            if (logicDesc != null)
            {
                if (logicDesc is RCLogicOperator)
                {
                    RCLogicOperator logOp = logicDesc as RCLogicOperator;
                    node = CreateLogicNode(logOp.LogicType);
                    foreach (RCLogic elem in logOp.Elements)
                    {
                        node.Nodes.Add(ParseLogicDesc(elem));
                    }
                }
                else
                {
                    node = CreateElementNode(logicDesc);
                }
            }

            return node;
        }

        private TreeNode CreateElementNode(String deviceID, String eventID, String deviceName)
        {
            if ((String.IsNullOrEmpty(deviceName) == false) &&
                (String.IsNullOrEmpty(deviceID) == false) &&
                (String.IsNullOrEmpty(eventID) == false))
            {
                TreeNode treeSource = new TreeNode();

                // The Name key is what ParseLogicTree later splits back into device and event.
                // Text is only for display.
                treeSource.Name = MakeTreeDeviceKey(deviceID, eventID);
                treeSource.Text = MakeTreeSourceName(deviceID, eventID, deviceName);
                treeSource.ImageIndex = treeSource.SelectedImageIndex = 5;

                return treeSource;
            }

            throw new LogicTreeException("Invalid Event descrption");
        }

        /// <summary>
        /// Expects an RCLogicTimedElement. Its display name needs a device lookup, so loading a
        /// tree throws when a referenced device cannot be found.
        /// </summary>
        private TreeNode CreateElementNode(RCLogic logicDesc)
        {
            if (logicDesc != null)
            {
                RCLogicTimedElement elem = logicDesc as RCLogicTimedElement;

                TreeNode treeSource = new TreeNode();

                treeSource.Name = MakeTreeDeviceKey(elem);
                treeSource.Text = MakeTreeSourceName(elem);
                treeSource.ImageIndex = treeSource.SelectedImageIndex = 5;

                return treeSource;
            }

            throw new LogicTreeException("Null logic descriptor");
        }

        private static string MakeTreeDeviceKey(string deviceID, string eventID)
        {
            return deviceID + ";" + eventID;
        }

        private static string MakeTreeDeviceKey(RCLogicTimedElement te)
        {
            return MakeTreeDeviceKey(te.DeviceID, te.Event);
        }

        private static string[] ExtractDeviceInfo(TreeNode node)
        {
            return node.Name.Split(';');
        }

        /// <summary>
        /// Keeps only the text after the last '.'. "Alarm.Motion" on device "Cam 1": LastIndexOf
        /// gives 5, Substring(6, 12-5-1=6) gives "Motion", and the result is "Motion on Cam 1".
        /// With no dot, LastIndexOf returns -1 and the whole name is kept.
        /// </summary>
        private static string GenTreeSourceName(string eventName, string devFullName)
        {
            string eventDispName = eventName.Substring(eventName.LastIndexOf('.') + 1, eventName.Length - eventName.LastIndexOf('.') - 1);
            string evtLongName = eventDispName + " on " + devFullName;
            return evtLongName;
        }

        private static string MakeTreeSourceName(string deviceID, string eventID, string deviceName)
        {
            return GenTreeSourceName(eventID, deviceName);
        }

        private string MakeTreeSourceName(RCLogicTimedElement te)
        {
            RCDevice rcDev = null;

            try
            {
                // An exception from the lookup and a null result are both turned into
                // LogicTreeException, with the device id in the message.
                rcDev = DeviceClient.GetDeviceInfo(te.DeviceID);
            }
            catch (Exception ex)
            {
                throw new LogicTreeException(string.Format("Problem getting device name for: {0}", te.DeviceID), ex);
            }

            if (rcDev != null)
            {
                return GenTreeSourceName(te.Event, rcDev.FullName);
            }

            throw new LogicTreeException(string.Format("Could not find device: {0}", te.DeviceID));
        }

        /// <summary>
        /// On the UI thread, this replaces the whole tree with the single root built from the
        /// descriptor, or leaves it empty for null. It then expands every node so the full
        /// expression is visible.
        /// </summary>
        private void InitializeTree(RCLogic logicDesc)
        {
            if (InvokeRequired == true)
            {
                this.Invoke(
                    new InitializeTreeDelegate(InitializeTree),
                    logicDesc);
            }
            else
            {
                m_logicTree.Nodes.Clear();
                if (logicDesc != null)
                {
                    m_logicTree.Nodes.Add(ParseLogicDesc(logicDesc));
                }
                m_logicTree.ExpandAll();
            }
        }

        /// <summary>
        /// Used for every validation, lookup and parse failure in this control. The protected
        /// constructor supports the Serializable attribute.
        /// </summary>
        [Serializable]
        public class LogicTreeException : Exception
        {
            public LogicTreeException()
            {
            }

            public LogicTreeException(string message)
                : base(message)
            {
            }

            public LogicTreeException(string message, Exception innerException)
                : base(message, innerException)
            {
            }

            protected LogicTreeException(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        /// <summary>
        /// UpdateButtons calls this at its end, so Changed fires on every selection change as well
        /// as on edits.
        /// </summary>
        private void NotifyChanged()
        {
            if (m_changedEvent != null)
                m_changedEvent(this, EventArgs.Empty);
        }
        #endregion

        #region public methods

        /// <summary>
        /// Subscribers are stored in the private m_changedEvent.
        /// </summary>
        [Browsable(false)]
        public event ChangedEventHandler Changed
        {
            add { m_changedEvent += value; }
            remove { m_changedEvent -= value; }
        }
        #endregion

        #region private methods
        private delegate void InitializeTreeDelegate(RCLogic logicDesc);
        /// <summary>
        /// A null device clears the tree, unlike the LogicDevice setter, which skips null.
        /// </summary>
        private void InitializeTree(RCDevice rcDev)
        {
            if (rcDev != null)
            {
                RCLogic logDescriptor = ExtractLogicDescriptor(rcDev);
                InitializeTree(logDescriptor);
            }
            else
            {
                InitializeTree((RCLogic)null);
            }
        }

        /// <summary>
        /// Returns true for a valid tree and throws otherwise. Leaves always pass. AND and OR need
        /// at least two children, each checked. NOT needs exactly one child, which is checked.
        /// BUFFER must be the top-level node with exactly one leaf child. NONE accepts any children
        /// without checking them. For example, NOT with two events throws, and AND with two events
        /// passes.
        /// </summary>
        private static bool ValidateLogic(TreeNode root)
        {
            if (IsLogicOperator(root) == true)
            {
                RCLogicType logOp = GetLogicOperatorType(root);

                switch (logOp)
                {
                    case RCLogicType.AND:
                    case RCLogicType.OR:
                        {
                            if (root.Nodes.Count < 2)
                            {
                                throw new LogicTreeException(String.Format("Invalid number of events for {0} operation.", logOp.ToString()));
                            }

                            foreach (TreeNode child in root.Nodes)
                            {
                                ValidateLogic(child);
                            }
                            break;
                        }

                    case RCLogicType.BUFFER:
                        {
                            // Only a top-level node has no Parent, so a BUFFER nested anywhere
                            // fails.
                            if (root.Parent != null)
                            {
                                throw new LogicTreeException("Invalid: One one buffer allowed and it MUST be the first entry");
                            }

                            if (root.Nodes.Count != 1)
                            {
                                throw new LogicTreeException("Invalid: Number of events for a Buffer operator");
                            }

                            if (IsLogicOperator(root.Nodes[0]) == true)
                            {
                                throw new LogicTreeException("Invalid: A buffer must contain one and only one event");
                            }

                            if (root.Nodes[0].Nodes.Count != 0)
                            {
                                throw new LogicTreeException("Invalid: A buffer must contain on and only one event with no sub events");
                            }

                            break;
                        }

                    case RCLogicType.NOT:
                        {
                            if (root.Nodes.Count != 1)
                            {
                                throw new LogicTreeException(String.Format("Invalid number of events for {0} operation.", logOp.ToString()));
                            }

                            ValidateLogic(root.Nodes[0]);
                            break;
                        }

                    case RCLogicType.NONE:
                        {
                            break;
                        }
                }

                return true;
            }

            return true;
        }

        /// <summary>
        /// Returns false for a null or leaf node. NONE, AND and OR accept any number of sources.
        /// BUFFER and NOT accept one only while they are still empty.
        /// </summary>
        private static bool VerifyCanAddSource(TreeNode root)
        {
            // i can add a source if we only have a buffer and we 
            // dont have any child nodes
            bool canAddSource = false;
            if (root != null)
            {
                if (IsLogicOperator(root) == true)
                {
                    switch (GetLogicOperatorType(root))
                    {
                        case RCLogicType.NONE:
                        case RCLogicType.AND:
                        case RCLogicType.OR:
                            canAddSource = true;
                            break;
                        case RCLogicType.BUFFER:
                        case RCLogicType.NOT:
                            {
                                if (root.Nodes.Count == 0)
                                {
                                    canAddSource = true;
                                }
                                break;
                            }
                    }
                }
            }
            return canAddSource;
        }

        private delegate RCLogic GetLogicDescriptionDelegate();
        private RCLogic GetLogicDescription()
        {
            if (InvokeRequired == true)
            {
                // Re-runs on the UI thread and returns its result, including any exception it
                // throws.
                return (RCLogic)Invoke(new GetLogicDescriptionDelegate(GetLogicDescription));

            }
            else
            {
                // must have logic info
                if ((m_logicTree != null) &&
                         (m_logicTree.Nodes.Count > 0))
                {
                    try
                    {
                        // Validation runs before parsing, so a malformed tree throws instead of
                        // yielding a partial RCLogic.
                        ValidateLogic(m_logicTree.Nodes[0]);
                        return ParseLogicTree(m_logicTree.Nodes[0]);
                    }
                    catch (LogicTreeException ex)
                    {
                        throw ex;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure, such as a leaf key that does not split into two
                        // parts, is wrapped with the original as the inner exception.
                        throw new LogicTreeException("Unexpected error, parsing the logic", ex);
                    }
                }

                throw new LogicTreeException("Logical Description Empty");
            }
        }

        private delegate void UpdateButtonsDelegate();
        /// <summary>
        /// Each case sets all five buttons and the source flag, so no state from the previous
        /// selection carries over.
        /// </summary>
        private void UpdateButtons()
        {
            if (InvokeRequired == false)
            {
                // the transactional logic for adding things...
                // we cannot add buffer twice for a device....
                // 
                if (m_logicTree.SelectedNode == null)
                {
                    // On an empty tree, any operator can become the root, but there is nothing to
                    // delete and nowhere to attach a source.
                    if (m_logicTree.Nodes.Count == 0)
                    {
                        // easy, can do anything, except we cannot delete anything
                        m_btnBUFFER.Enabled = true;
                        m_btnNOT.Enabled = true;
                        m_btnAND.Enabled = true;
                        m_btnOR.Enabled = true;
                        m_btnDelete.Enabled = false;
                        m_canAddSource = false;
                    }
                    else
                    {
                        // select the root, we cannot do anything, except delete
                        m_btnBUFFER.Enabled = false;
                        m_btnNOT.Enabled = false;
                        m_btnAND.Enabled = false;
                        m_btnOR.Enabled = false;
                        m_btnDelete.Enabled = false;
                        m_canAddSource = false;
                    }
                }
                else
                {
                    if (IsLogicOperator(m_logicTree.SelectedNode) == true)
                    {
                        switch (GetLogicOperatorType(m_logicTree.SelectedNode))
                        {
                            // Operators that take several inputs can nest NOT, AND or OR and take
                            // sources. BUFFER stays disabled because ValidateLogic allows it only
                            // at the top.
                            case RCLogicType.NONE:
                            case RCLogicType.AND:
                            case RCLogicType.OR:
                                {
                                    m_btnBUFFER.Enabled = false;
                                    m_btnNOT.Enabled = true;
                                    m_btnAND.Enabled = true;
                                    m_btnOR.Enabled = true;
                                    m_btnDelete.Enabled = true;
                                    m_canAddSource = true;
                                    break;
                                }
                            // Nothing can go under a BUFFER except its single event. The flag is
                            // true here, but CanAddSource also requires the buffer to be empty.
                            case RCLogicType.BUFFER:
                                {
                                    m_btnBUFFER.Enabled = false;
                                    m_btnNOT.Enabled = false;
                                    m_btnAND.Enabled = false;
                                    m_btnOR.Enabled = false;
                                    m_btnDelete.Enabled = true;
                                    m_canAddSource = true;
                                    break;
                                }

                            case RCLogicType.NOT:
                                {
                                    // A NOT that already has its one child is full and can only be
                                    // deleted.
                                    if (m_logicTree.SelectedNode.Nodes.Count > 0)
                                    {
                                        m_btnBUFFER.Enabled = false;
                                        m_btnNOT.Enabled = false;
                                        m_btnAND.Enabled = false;
                                        m_btnOR.Enabled = false;
                                        m_btnDelete.Enabled = true;
                                        m_canAddSource = false;
                                    }
                                    else
                                    {
                                        m_btnBUFFER.Enabled = false;
                                        m_btnNOT.Enabled = false;
                                        m_btnAND.Enabled = true;
                                        m_btnOR.Enabled = true;
                                        m_btnDelete.Enabled = true;
                                        m_canAddSource = true;
                                    }
                                    break;
                                }
                        }
                    }
                    else  // is a device event ...
                    {
                        // Event leaves accept no children.
                        m_btnBUFFER.Enabled = false;
                        m_btnNOT.Enabled = false;
                        m_btnAND.Enabled = false;
                        m_btnOR.Enabled = false;
                        m_btnDelete.Enabled = true;
                        m_canAddSource = false;
                    }
                }

                NotifyChanged();
            }
            else
            {
                // Invoke blocks until the UI thread has refreshed the buttons.
                Invoke(new UpdateButtonsDelegate(UpdateButtons));
            }
        }
        #endregion

        #region event handlers
        /// <summary>
        /// Clicking and selecting both refresh the buttons, so the enabled state tracks the node
        /// the user points at.
        /// </summary>
        private void OnLogicTreeClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            UpdateButtons();
        }

        private void OnAfterSelect(object sender, TreeViewEventArgs e)
        {
            UpdateButtons();
        }

        private delegate void AddAlarmLogicDelegate(RCLogicType logicalOperator);
        /// <summary>
        /// On an empty tree the new operator becomes the root and is selected. Otherwise it is
        /// appended under the selected node. The operator buttons are all disabled when the tree
        /// has nodes but none is selected, so a button click only reaches the append path with a
        /// selection.
        /// </summary>
        private void AddAlarmLogic(RCLogicType logicalOperator)
        {
            if (InvokeRequired != false)
            {
                Invoke(new AddAlarmLogicDelegate(AddAlarmLogic),
                    new object[] { logicalOperator });
            }
            else
            {
                TreeNode node = CreateLogicNode(logicalOperator);

                if (m_logicTree.Nodes.Count == 0)
                {
                    m_logicTree.Nodes.Add(node);
                    m_logicTree.SelectedNode = node;
                }
                else
                {
                    m_logicTree.SelectedNode.Nodes.Add(node);
                }

                // Expands the selected node so the new child is visible.
                m_logicTree.SelectedNode.Expand();

                UpdateButtons();
            }
        }

        private delegate void AddAlarmSourceDelegate(String deviceID, String eventID, String deviceName);
        /// <summary>
        /// Checks the strings first and then the flag from the last UpdateButtons. The new leaf
        /// goes under the selected node, and the buttons are refreshed because the parent may now
        /// be full.
        /// </summary>
        private void AddAlarmSource(String deviceID, String eventID, String deviceName)
        {
            if (InvokeRequired != false)
            {
                Invoke(new AddAlarmSourceDelegate(AddAlarmSource),
                    new object[] { deviceID, eventID, deviceName });
            }
            else
            {
                if ((String.IsNullOrEmpty(deviceName) == false) &&
                    (String.IsNullOrEmpty(deviceID) == false) &&
                    (String.IsNullOrEmpty(eventID) == false))
                {
                    if (m_canAddSource == true)
                    {
                        TreeNode node = CreateElementNode(deviceID, eventID, deviceName);
                        if (node != null)
                        {
                            m_logicTree.SelectedNode.Nodes.Add(node);
                            m_logicTree.SelectedNode.Expand();

                            UpdateButtons();
                        }
                        else
                        {
                            throw new LogicTreeException("Unable to create Add alarm source");
                        }
                    }
                    else
                    {
                        throw new LogicTreeException("Not able to add an alarm source to the Logic Description");
                    }
                }
                else
                {
                    throw new LogicTreeException("Invalid DeviceID, or event");
                }
            }
        }

        private delegate void DeleteAlarmNodeDelegate();
        /// <summary>
        /// Removes the selected node together with its subtree. With no selection, it only
        /// refreshes the buttons.
        /// </summary>
        private void DeleteAlarmNode()
        {
            if (InvokeRequired != false)
            {
                Invoke(new DeleteAlarmNodeDelegate(DeleteAlarmNode));
            }
            else
            {
                if (m_logicTree.SelectedNode != null)
                {
                    m_logicTree.Nodes.Remove(m_logicTree.SelectedNode);
                }

                UpdateButtons();
            }
        }

        private void OnANDClicked(object sender, EventArgs e)
        {
            AddAlarmLogic(RCLogicType.AND);
        }

        private void OnORClicked(object sender, EventArgs e)
        {
            AddAlarmLogic(RCLogicType.OR);
        }

        private void OnNOTClicked(object sender, EventArgs e)
        {
            AddAlarmLogic(RCLogicType.NOT);
        }

        private void OnBUFFERClicked(object sender, EventArgs e)
        {
            AddAlarmLogic(RCLogicType.BUFFER);
        }

        private void OnDeleteClicked(object sender, EventArgs e)
        {
            DeleteAlarmNode();
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Disposing the container also disposes the image list created with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Besides layout, this hooks the tree's AfterSelect and NodeMouseClick and each button's
        /// Click to the handlers above. It also fixes the image order that CreateLogicNode and the
        /// event leaves rely on, with index 5 used for events.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCLogicTree));
            this.m_logicTree = new System.Windows.Forms.TreeView();
            this.m_imgListLogic = new System.Windows.Forms.ImageList(this.components);
            this.m_btnDelete = new System.Windows.Forms.Button();
            this.m_btnNOT = new System.Windows.Forms.Button();
            this.m_btnBUFFER = new System.Windows.Forms.Button();
            this.m_btnOR = new System.Windows.Forms.Button();
            this.m_btnAND = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_logicTree
            // 
            resources.ApplyResources(this.m_logicTree, "m_logicTree");
            this.m_logicTree.ImageList = this.m_imgListLogic;
            this.m_logicTree.Name = "m_logicTree";
            this.m_logicTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterSelect);
            this.m_logicTree.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnLogicTreeClick);
            // 
            // m_imgListLogic
            // 
            this.m_imgListLogic.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imgListLogic.ImageStream")));
            this.m_imgListLogic.TransparentColor = System.Drawing.Color.Transparent;
            this.m_imgListLogic.Images.SetKeyName(0, "clock_add.png");
            this.m_imgListLogic.Images.SetKeyName(1, "complex_alarm_BUFFER.png");
            this.m_imgListLogic.Images.SetKeyName(2, "complex_alarm_NOT.png");
            this.m_imgListLogic.Images.SetKeyName(3, "complex_alarm_AND.png");
            this.m_imgListLogic.Images.SetKeyName(4, "complex_alarm_OR.png");
            this.m_imgListLogic.Images.SetKeyName(5, "flash.png");
            // 
            // m_btnDelete
            // 
            resources.ApplyResources(this.m_btnDelete, "m_btnDelete");
            this.m_btnDelete.Name = "m_btnDelete";
            this.m_btnDelete.UseVisualStyleBackColor = true;
            this.m_btnDelete.Click += new System.EventHandler(this.OnDeleteClicked);
            // 
            // m_btnNOT
            // 
            resources.ApplyResources(this.m_btnNOT, "m_btnNOT");
            this.m_btnNOT.Name = "m_btnNOT";
            this.m_btnNOT.UseVisualStyleBackColor = true;
            this.m_btnNOT.Click += new System.EventHandler(this.OnNOTClicked);
            // 
            // m_btnBUFFER
            // 
            resources.ApplyResources(this.m_btnBUFFER, "m_btnBUFFER");
            this.m_btnBUFFER.Name = "m_btnBUFFER";
            this.m_btnBUFFER.UseVisualStyleBackColor = true;
            this.m_btnBUFFER.Click += new System.EventHandler(this.OnBUFFERClicked);
            // 
            // m_btnOR
            // 
            resources.ApplyResources(this.m_btnOR, "m_btnOR");
            this.m_btnOR.Name = "m_btnOR";
            this.m_btnOR.UseVisualStyleBackColor = true;
            this.m_btnOR.Click += new System.EventHandler(this.OnORClicked);
            // 
            // m_btnAND
            // 
            resources.ApplyResources(this.m_btnAND, "m_btnAND");
            this.m_btnAND.Name = "m_btnAND";
            this.m_btnAND.UseVisualStyleBackColor = true;
            this.m_btnAND.Click += new System.EventHandler(this.OnANDClicked);
            // 
            // RCLogicTree
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_btnAND);
            this.Controls.Add(this.m_btnOR);
            this.Controls.Add(this.m_btnBUFFER);
            this.Controls.Add(this.m_btnNOT);
            this.Controls.Add(this.m_btnDelete);
            this.Controls.Add(this.m_logicTree);
            this.Name = "RCLogicTree";
            this.ResumeLayout(false);
        }
        #endregion

        #region delagates
        public delegate void ChangedEventHandler(Object sender, EventArgs e);
        /// <summary>
        /// Kept private. Subscribers go through the Changed accessor.
        /// </summary>
        private event ChangedEventHandler m_changedEvent;
        #endregion

        #region Designer Property
        /// <summary>
        /// Written only by UpdateButtons. Read by AddAlarmSource and CanAddSource.
        /// </summary>
        private bool m_canAddSource; // true when we can add an item directly

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.TreeView m_logicTree;
        private System.Windows.Forms.Button m_btnDelete;
        private System.Windows.Forms.Button m_btnNOT;
        private System.Windows.Forms.Button m_btnBUFFER;
        private System.Windows.Forms.Button m_btnOR;
        private System.Windows.Forms.Button m_btnAND;
        private System.Windows.Forms.ImageList m_imgListLogic;
        #endregion
        #endregion
    }
}
