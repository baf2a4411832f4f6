/*
 * Carries a boolean state and a copy of the events that produced it, and hands out a fresh array
 * on each read so handlers cannot change the stored list.
 */
using System;
using System.Collections.Generic;

namespace JaldeMex.CCTV {
    public class LogicEventArgs : EventArgs {

        private bool m_state;
        private List<RCEvent> m_events;

        public RCEvent[] LogicEvents {
            get { return m_events.ToArray(); }
        }

        public bool State {
            get { return m_state; }
        }


        public LogicEventArgs(bool state, RCEvent[] evts) {
            m_state = state;
            // Copies the caller's array; passing null makes the List constructor throw
            // ArgumentNullException.
            m_events = new List<RCEvent>(evts);
        }

    }
}
