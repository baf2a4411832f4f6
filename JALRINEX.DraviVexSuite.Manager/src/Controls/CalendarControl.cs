/*
 * Declares event delegate types for user menu and layout events, plus the layout event's argument
 * class, which holds an integer layout index set once at construction.
 */
using System;
using System.Windows.Forms;
using JaldeMex.CCTV;
using JaldeMex.CCTV.UI;

namespace JALRINEX.DraviVexSuite.Manager.Controls
{
    public delegate void UserMenuEventHander(object sender, UserMenuEventArgs e);

    public delegate void VPLayoutEventHander(object sender, VPLayoutEventArgs e);

    public class VPLayoutEventArgs : EventArgs
    {
        public int LayoutIndex
        {
            get
            {
                return m_index;
            }
        }

        /// <summary>
        /// The index is stored exactly as passed, with no range check.
        /// </summary>
        public VPLayoutEventArgs(int index)
        {
            m_index = index;
        }

        private int m_index;
    }
}
