/*
 * Pop-up menu of six layout buttons, all wired to one click handler. A click checks the clicked
 * control, passes the number in its Tag to LayoutSelected subscribers and hides the menu.
 */
using System;
using System.Windows.Forms;

using JALRINEX.DraviVexSuite.ClientUI;


namespace JALRINEX.DraviVexSuite.Manager.Controls
{
    public partial class LayoutMenu : JaldeMex.CCTV.UI.Elements.RCContextMenuForm       
    {       
        /// <summary>
        /// Event for layout sellected.
        /// </summary>
	    event VPLayoutEventHander m_layoutSelected;
	    /// <summary>
	    /// The accessors forward subscriptions to the private delegate that the click handler
	    /// invokes.
	    /// </summary>
	    public event VPLayoutEventHander LayoutSelected
	    {
		    add{ m_layoutSelected += value;}
		    remove{ m_layoutSelected -= value;}
	    }

        #region constructor  & destructor fucntion
        /// <summary>
        /// Construct.
        /// </summary>
        public LayoutMenu()
        {
            InitializeComponent();
        }
        #endregion

        #region private functions
        /// <summary>
        /// add recognise the layout sellected, and raise the layout sellected event.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void OnLayoutClicked(object sender, System.EventArgs e)
        {
            Control objControl = sender as Control;
            foreach (Control ctrl in this.Controls)
            {
                JaldeMex.CCTV.UI.Elements.RCHoverButton btn = ctrl as JaldeMex.CCTV.UI.Elements.RCHoverButton;
                if (btn != null)
                    btn.Checked = (objControl == ctrl);
            }
            if (m_layoutSelected != null && objControl != null )                
            {
                // Tag holds the layout as a string, e.g. "3" for the third button and "0" for the
                // sixth; a non-numeric Tag makes int.Parse throw before Hide runs.
                int layout = int.Parse(objControl.Tag as string);
                m_layoutSelected(this, new VPLayoutEventArgs(layout));
            }
            // Runs even with no subscribers, so any pick closes the menu.
            this.Hide();
        }

        #endregion  
    }
}
