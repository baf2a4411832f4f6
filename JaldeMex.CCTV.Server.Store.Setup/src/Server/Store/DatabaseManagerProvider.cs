/*
 * Hands every caller one shared IDatabaseMgr, created as a DatabaseManagerSqlDmo on the first call
 * and reused afterwards.
 */
namespace JaldeMex.CCTV.Server.Store
{
	internal static class DatabaseManagerProvider
	{
		#region Fields (2) 

		private static IDatabaseMgr sm_mgr;
		private static object sm_lock = new object();

		#endregion Fields 

        #region Methods (1) 

        #region Statics (1) 

		public static IDatabaseMgr GetManager()
		{
			// The lock stops concurrent first calls from each creating a manager.
			lock (sm_lock)
			{
				if (sm_mgr == null)
				{
					sm_mgr = new DatabaseManagerSqlDmo();
				}
				return sm_mgr;
			}
		}

		#endregion Statics 

		#endregion Methods 
	}
}
