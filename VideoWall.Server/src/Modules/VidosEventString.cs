using System;

namespace VideoWall.Server.Modules
{
    class VidosEventString
    {
        private const string EVENT_ID =     "/lorvalia/vidosevents";
        private const string LAYOUT_PREFIX ="/mpd/layout/";
        private const string CONNECT_PREFIX="/lorvalia";

        private string m_target;
        private string[] m_split;

        public int Layout
        {
            get
            {
                if (m_split.Length >= 4)
                    return int.Parse(m_split[3]);

                return -1;
            }
        }

        public int Monitor
        {
            get
            {
                if (m_split.Length >= 3)
                    return int.Parse(m_split[1]);

                return -1;
            }
        }

        public int Tile
        {
            get
            {
                if (m_split.Length >= 3)
                    return int.Parse(m_split[2]);

                return -1;
            }
        }

        public string ConnectTarget
        {
            get
            {
                int ix = m_target.IndexOf(CONNECT_PREFIX);

                return m_target.Substring(ix, m_target.Length - ix);
            }
        }

        public void ForceStream1()
        {
            string url = m_split[m_split.Length-1];
            int ix = m_target.IndexOf(CONNECT_PREFIX);

            if (ix >= 0 && url.Length == 2)
            {
                m_target = m_target.Remove(m_target.Length - 1) + '0';
            }
        }

        public void ForceStream2()
        {
            string url = m_split[m_split.Length - 1];
            int ix = m_target.IndexOf(CONNECT_PREFIX);

            if (ix >= 0 && url.Length == 2)
            {
                m_target = m_target.Remove(m_target.Length - 1) + '1';
            }
        }
        
        public VidosEventString(string target)
        {
            if (!target.StartsWith(EVENT_ID))
                throw new ArgumentException("Event target string is invalid!");

            m_target = target.Substring(EVENT_ID.Length, target.Length - EVENT_ID.Length);
            m_split  = m_target.Split('/');
        }
    }
}
