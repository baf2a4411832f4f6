/*
 * Carries a view state and an optional selected flag as event data; both are set once by a
 * constructor and then only read through getter properties.
 */
namespace JALRINEX.DraviVexSuite.ClientUI
{
    using System;

    public class ViewEventArgs : EventArgs
    {
        #region Private Fields

        private ViewState m_state;
        private bool m_selected = false;

        #endregion Private Fields

        #region Public Properties

        public ViewState State
        {
            get { return m_state; }
        }

        public bool Selected
        {
            get { return m_selected; }
        }

        #endregion Public Properties

        #region Public Constructors

        public ViewEventArgs(ViewState state)
        {
            m_state = state;
            // The one-argument form always leaves Selected false, so handlers reading it see the
            // event as unselected.
            m_selected = false;
        }

        public ViewEventArgs(ViewState state, bool selected)
        {
            m_state = state;
            m_selected = selected;
        }

        #endregion Public Constructors
    }
}
