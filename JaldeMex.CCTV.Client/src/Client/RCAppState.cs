/*
 * Keeps application state names in a list. AddState and RemoveState return a snapshot array of the
 * states after the change, and HasPlayback and HasLive test for two fixed state names.
 */
using System;
using System.Collections.Generic;

namespace JaldeMex.CCTV.Client
{
    public class RCAppState
    {
        private List<string> m_listStates = new List<string>();

        public RCAppState()
        {

        }

        public bool HasState( string strState )
        {
            return m_listStates.Contains( strState );
        }

        public bool HasPlayback()
        {
            return HasState("PelviVel.AppStates.Playback");
        }

        public bool HasLive()
        {
            return HasState("PelviVel.AppStates.LiveVideo");
        }

        public string[] UnitedStates()
        {
                return m_listStates.ToArray();
        }

        public string[] AddState( string strState )
        {
            // The Contains check keeps each name at most once, so adding a name that is already
            // held leaves the list unchanged.
            if (!m_listStates.Contains(strState))
            {
                m_listStates.Add(strState);
            }

            return m_listStates.ToArray();
        }

        public string[] RemoveState( string strState )
        {
            if ( m_listStates.Contains( strState ) )
            {
                m_listStates.Remove( strState );
            }
                        
            // ToArray builds a new array, so callers can't change the stored list through it.
            // Removing an absent name just returns the current states.
            return m_listStates.ToArray();
        }
    }
}
