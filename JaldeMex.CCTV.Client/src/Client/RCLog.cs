/*
 * A static front for one logger named by CATEGORY, created once when the class is first used. Each
 * level method passes its subcategory, format string and arguments unchanged to the same level on
 * that shared logger.
 */
using Galvoza.NetMedEx.Utility.Logging;

namespace JaldeMex.CCTV.Client
{
   public static class RCLog
   {
      public const string CATEGORY = "RCLog";

      static ILogger sm_log = LogController.GetLogger(CATEGORY);

      public static void DEBUG(string subCategory, string fmt, params object[] args)
      {
          sm_log.DEBUG(subCategory,fmt,args);
      }
      public static void INFO (string subCategory, string fmt, params object[] args)
      {
          sm_log.INFO(subCategory, fmt, args);
      }
      public static void WARN (string subCategory, string fmt, params object[] args)
      {
          sm_log.WARN(subCategory, fmt, args);
      }
      public static void ERROR (string subCategory, string fmt, params object[] args)
      {
         sm_log.ERROR(subCategory, fmt, args);
      }
      public static void FATAL (string subCategory, string fmt, params object[] args)
      {
          sm_log.FATAL(subCategory, fmt, args);
      }
   }
}
