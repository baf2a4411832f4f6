/*
 * A user control that shows the base control's mapsets in a sorted drop-down list and reports
 * selection and list changes as events. When OnMapsetsChanged runs, it refills the list from
 * Mapsets, restores the earlier selection by MapsetID, and raises MapsetCollectionUpdated through
 * CallEventAsync. A user pick in the list raises SelectedMapsetChanged the same way. Handlers are
 * stored through AddHandler under string keys that CallEventAsync later looks up. The control's
 * height is held equal to the inner combo's height.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JaldeMex.CCTV;

namespace JaldeMex.CCTV.UI
{
    public class RCMapsetCombo : RCMapControl
    {
        /// <summary>
        /// Key under which SelectedMapsetChanged handlers are stored; OnComboSelectedChanged raises
        /// it.
        /// </summary>
        const string MapsetSelectedEvent = "MapsetSelectedEvent";
        const string MapsetChangedEvent = "MapsetChangedEvent";

        ///<summary>Event that is raised when the Mapsets collection is updated. This occurs when the 
        /// service is set or mapsets or added or removed from the collection</summary>
        const string MapsUpdatedEvent = "MapsUpdatedEvent";

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox m_combo;
        // NOTE: The following procedure is required by the Windows Form Designer
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCMapsetCombo));
            this.m_combo = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // m_combo
            // 
            this.m_combo.DisplayMember = "Name";
            resources.ApplyResources(this.m_combo, "m_combo");
            this.m_combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_combo.Name = "m_combo";
            this.m_combo.Sorted = true;
            this.m_combo.SelectedIndexChanged += new System.EventHandler(this.OnComboSelectedChanged);
            this.m_combo.SizeChanged += new System.EventHandler(this.OnComboSizeChanged);
            // 
            // RCMapsetCombo
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.m_combo);
            this.Name = "RCMapsetCombo";
            this.SizeChanged += new System.EventHandler(this.OnSizeChanged);
            this.ResumeLayout(false);

        }

        public RCMapsetCombo()
            : base()
        {
            InitializeComponent();
        }

        private void OnComboSizeChanged(object sender, EventArgs e)
        {
            // Both size handlers reset Height to the combo's height, so resizing the control
            // cannot leave empty space below the drop-down list.
            Height = m_combo.Size.Height;
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            Height = m_combo.Size.Height;
        }

        private void OnComboSelectedChanged(object sender, EventArgs e)
        {
            // A cleared selection, or an item that is not an RCMapset, raises no event.
            if (SelectedMapset != null)
            {
                CallEventAsync(MapsetSelectedEvent, new System.EventArgs());
            }
        }

        protected override void OnMapsetsChanged(System.EventArgs args)
        {
            try
            {

                RCMapset[] mapsets = Mapsets;
                // The old selection must be read before Items.Clear, which leaves the combo with
                // no selected item.
                RCMapset selMapset = SelectedMapset;

                m_combo.SuspendLayout();
                try
                {
                    m_combo.Items.Clear();
                    for (int i = 0; i < mapsets.Length; i++)
                    {
                        m_combo.Items.Add(mapsets[i]);
                    }

                    // After Clear nothing is selected, so the first test is true and the old
                    // mapset is re-applied. The setter matches by MapsetID, so a mapset still in
                    // the new list is selected again, and a missing one leaves the selection
                    // empty.
                    if (SelectedMapset == null || SelectedMapset.MapsetID != selMapset.MapsetID)
                    {
                        SelectedMapset = selMapset;
                    }
                }
                finally
                {
                    m_combo.ResumeLayout();
                }

                CallEventAsync(MapsUpdatedEvent, new System.EventArgs());
            }
            catch (Exception ex)
            {
                // Errors go to HandleException instead of propagating to the caller, and
                // MapsUpdatedEvent is then not raised.
                HandleException(ex);
            }


        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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

        /// <summary>
        /// The index refers to the combo's sorted order, not to the order of the Mapsets array. -1
        /// clears the selection, and an out-of-range value makes the ComboBox throw.
        /// </summary>
        public int SelectedMapsetIndex
        {
            get
            {
                return m_combo.SelectedIndex;
            }

            set
            {
                m_combo.SelectedIndex = value;
            }
        }

        /// <summary>
        /// Gets or sets the ID of the currently selected mapset
        /// </summary>
        [Browsable(false),
        DefaultValue(null)]

        public string SelectedMapsetID
        {
            get
            {
                RCMapset mapset = SelectedMapset;
                if (mapset == null)
                {
                    return null;
                }

                return mapset.MapsetID;
            }

            set
            {
                if (value == null)
                {
                    m_combo.SelectedItem = null;
                }
                else
                {
                    // There is no break, so if several items share the ID, the last one stays
                    // selected. An unknown ID leaves the current selection unchanged.
                    foreach (RCMapset mapset in m_combo.Items)
                    {
                        if (mapset.MapsetID == value)
                        {
                            m_combo.SelectedItem = mapset;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the currently selected mapset
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RCMapset SelectedMapset
        {
            get
            {
                return m_combo.SelectedItem as RCMapset;
            }

            set
            {
                if (value == null)
                {
                    m_combo.SelectedItem = null;
                }
                else
                {
                    // With an empty list, a non-null value is ignored and nothing becomes
                    // selected.
                    if (m_combo.Items.Count == 0)
                    {
                        return;
                    }

                    // Items are compared by MapsetID, not by reference, so a different instance
                    // with the same ID selects the list's own item. The loop stops at the first
                    // match.
                    foreach (RCMapset mapset in m_combo.Items)
                    {
                        if (mapset.MapsetID == value.MapsetID)
                        {
                            m_combo.SelectedItem = mapset;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when the SelectedMapset changes
        /// </summary>
        public event EventHandler SelectedMapsetChanged
        {
            add
            {
                AddHandler(MapsetSelectedEvent, value);
            }

            remove
            {
                RemoveHandler(MapsetSelectedEvent, value);
            }
        }

        /// <summary>
        /// Called when the selected Mapsets collection is updated.This occurs when the RCInterface is set or mapsets are added
        /// or removed
        /// </summary>
        public event EventHandler MapsetCollectionUpdated
        {
            add
            {
                // Handlers stored here run after each successful refill in OnMapsetsChanged.
                AddHandler(MapsUpdatedEvent, value);
            }

            remove
            {
                RemoveHandler(MapsUpdatedEvent, value);
            }
        }
    }
}
