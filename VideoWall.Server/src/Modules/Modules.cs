using System;

namespace VideoWall.Server.Modules
{
	/// <summary>
	/// Summary description for Modules.
	/// </summary>
	public static class Modules
	{
		/// <summary>
		/// One lock serves every accessor, so module lookups run one at a time across all of them.
		/// </summary>
		private static object sm_lock = new object();

		// Accessors to Concrete Modules

		public static IMPDControl Control
		{
			get
			{
				try
				{
					lock (sm_lock)
					{
						// "as" yields null when the found module does not implement the interface,
						// so callers can get null without an exception.
						return ServerWrapper.Instance.GetModule(typeof(IMPDControl)) as IMPDControl;
					}
				}
				catch
				{
					// Any failure during lookup is replaced by this generic exception, and the
					// original exception is not kept.
					throw new Exception("Problem finding VideoWall Module");
				}
			}
		}
        
		public static IMPDLayout Layout
		{
			get
			{
				try 
				{
					lock (sm_lock)
					{
						return ServerWrapper.Instance.GetModule(typeof(IMPDLayout)) as IMPDLayout;
					}
				}
				catch 
				{
					throw new Exception("Problem finding VideoWall Module");
				}
			}
		}
        
		public static IMPDPing Ping
		{
			get
			{
				try
				{
					lock (sm_lock)
					{
						return ServerWrapper.Instance.GetModule(typeof(IMPDPing)) as IMPDPing;
					}
				}
				catch
				{
					throw new Exception("Problem finding VideoWall Module");
				}
			}
		}
        
        public static IMPDVidosSupport Vidos
        {
            get
            {
                try
                {
                    lock (sm_lock)
                    {
                        return ServerWrapper.Instance.GetModule(typeof(IMPDVidosSupport)) as IMPDVidosSupport;
                    }
                }
                catch
                {
                    throw new Exception("Problem finding VideoWall Module");
                }
            }
        }

        public static IMPDCoViSupport CoViScanManagerSupport
        {
            get
            {
                try
                {
                    lock (sm_lock)
                    {
                        return ServerWrapper.Instance.GetModule(typeof(IMPDCoViSupport)) as IMPDCoViSupport;
                    }
                }
                catch
                {
                    throw new Exception("Problem finding VideoWall Module");
                }
            }
        }
	}
}
