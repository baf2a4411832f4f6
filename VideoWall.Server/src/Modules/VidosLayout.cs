using System;
using System.Drawing;
using System.Collections.Generic;

namespace VideoWall.Server.Modules
{
    class VidosLayout : MPDLayout
    {
        public ushort Index { get { return m_index; } set { m_index = value; } }
        
        private static object sm_lock = new Object();
        private static Dictionary<ushort, VidosLayout> sm_layouts = new Dictionary<ushort, VidosLayout>();

        private ushort m_index;

        public VidosLayout(ushort index, int dim)
            :base (dim, dim)
        {
            m_index = index;
        }

        public VidosLayout(ushort index, Size size)
            :base (size)
        {
            m_index = index;
        }

        public static void CreateMatrixLayout(ushort key, int dimension)
        {
            AddLayout(key, new VidosLayout(key, dimension));
        }

        public static void AddLayout(ushort key, VidosLayout layout)
        {
            lock (sm_lock)
            {
                if (!sm_layouts.ContainsKey(key))
                {
                    sm_layouts.Add(key, layout);
                }
            }
        }

        public static void RemoveLayout(ushort key)
        {
            lock (sm_lock)
            {
                if (sm_layouts.ContainsKey(key))
                {
                    sm_layouts.Remove(key);
                }
            }
        }

        public static ushort FindLayout(MPDLayout layout)
        {
            lock (sm_lock)
            {
                foreach (VidosLayout l in sm_layouts.Values)
                {
                    if (l.Width == layout.Width && l.Height == layout.Height)
                        return l.Index;
                }

                return 0;
            }
        }

        public static VidosLayout GetLayout(ushort key)
        {
            lock (sm_lock)
            {
                if (sm_layouts.ContainsKey(key))
                    return sm_layouts[key];

                return null;
            }
        }

        public static ushort[] GetLayoutKeys()
        {
            lock (sm_lock)
            {
                ushort[] keys = new ushort[sm_layouts.Keys.Count];
                sm_layouts.Keys.CopyTo(keys, 0);
                return keys;
            }
        }

        public static MPDLayout[] GetLayouts()
        {
            lock (sm_lock)
            {
                List<MPDLayout> layouts = new List<MPDLayout>();

                foreach (VidosLayout l in sm_layouts.Values)
                {
                    layouts.Add(new MPDLayout(l.Serialised));
                }

                return layouts.ToArray();
            }
        }

        public static bool IsValid(ushort key)
        {
            lock (sm_lock)
            {
                return sm_layouts.ContainsKey(key);
            }
        }
    }
}
