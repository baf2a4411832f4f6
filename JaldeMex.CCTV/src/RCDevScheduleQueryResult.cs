using System;

namespace JaldeMex.CCTV
{
   /// <summary>
   /// Schedule query result object. Stores the query object, as well as results.
   /// </summary>
   [Serializable]
   public class RCDevScheduleQueryResult : RCObject
   {
      private RCDevScheduleInfo[] m_schedules;
      private RCDevScheduleQuery m_query;

      /// <summary>
      /// Default constructor
      /// </summary>
      /// <param name="query">Query which extracted these results.</param>
      /// <param name="scheds">Schedules found by the query.</param>
      public RCDevScheduleQueryResult(RCDevScheduleQuery query, RCDevScheduleInfo[] scheds)
      {
         RCDevScheduleQueryResult.ParamNotNull(scheds);
         RCDevScheduleQueryResult.ParamNotNull(query);

         // Copying the array means later changes to the caller's array do not alter these results.
         // The schedule objects in it are still shared.
         m_schedules = scheds.Clone() as RCDevScheduleInfo[];
         m_query = query;
      }

      /// <summary>
      /// Schedules found by the query.
      /// </summary>
      public RCDevScheduleInfo[] Schedules
      {
         get
         {
            // Each call returns a fresh copy of the array, so callers cannot replace results held
            // here.
            return m_schedules.Clone() as RCDevScheduleInfo[];
         }
      }

      /// <summary>
      /// The query which produced these results.
      /// </summary>
      public RCDevScheduleQuery Query
      {
         get
         {
            return m_query;
         }
      }
   }
}
