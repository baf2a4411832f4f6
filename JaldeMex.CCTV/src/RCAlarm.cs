using System;

namespace JaldeMex.CCTV
{
   /// <summary>
   /// Alarm object which is created for each unique alarm.
   /// </summary>
   [Serializable]
   public sealed class RCAlarm : RCObject
   {
      RCEvent m_event;
      String[] m_usersAcked;
      String[] m_usersHandled;
      DateTime m_lastUpdateUtc;
      Int32 m_raisedCount;

      /// <summary>
      /// Alarms are identified uniquely by a combination of their respective
      /// event type and resource ID. This format function does just that.
      /// </summary>
      /// <returns>Formatted alarm ID composed of the event type and resource ID.</returns>
      /// <exception cref="System.ArgumentException">
      /// Thrown if both eventType and resourceID are empty or null.
      /// </exception>
      public static string FormatID(string eventType, string resourceID)
      {
         // Only the case where both parts are empty is rejected, so IDs such as "@Cam1" or
         // "Motion@" can still be produced.
         if (String.IsNullOrEmpty(eventType) && String.IsNullOrEmpty(resourceID))
         {
            throw new ArgumentException("Either 'eventType' or 'resourceID' " +
               "must be a non-empty string.");
         }
         // The '@' separator is what ParseID splits on. For example, "Motion" and "Cam1" give
         // "Motion@Cam1".
         return String.Format("{0}@{1}", eventType, resourceID);
      }

      /// <summary>
      /// Take a valid alarmID and parse it into its component event type and
      /// resource ID.
      /// </summary>
      /// <param name="alarmID">Alarm ID to parse.</param>
      /// <param name="eventType">The event type that alarm was raised from.</param>
      /// <param name="resourceID">If the alarm is for a particular device, this
      /// value will be the device ID.</param>
      /// <exception cref="System.ArgumentException">Thrown if the alarm ID is not
      /// properly formatted or empty</exception>
      public static void ParseID(String alarmID, out String eventType, out String resourceID)
      {
         if (String.IsNullOrEmpty(alarmID))
         {
            throw new ArgumentException("'alarmID' must be a non-empty string");
         }
         // The split is at the first '@', so any later '@' characters stay in resourceID. For
         // example, "Motion@Cam1" gives "Motion" and "Cam1", and "@Cam1" gives an empty eventType.
         int atPos = alarmID.IndexOf('@');
         if (atPos < 0)
         {
            throw new ArgumentException("Not a properly formatted alarm id");
         }
         eventType = alarmID.Substring(0, atPos);
         resourceID = alarmID.Substring(atPos + 1);
      }

      /// <summary>
      /// The challenge with the alarm system is determining the current alarm state.
      /// Currently, if any user has acknowledged an alarm, it does not matter what
      /// happens with alarms from that event type from that device until an 
      /// escalation occurs.
      /// 
      /// By forcing the constructor to be used, the caller must originate such 
      /// an object from the RCServer, which is where all the logic lives for determining
      /// state.
      /// </summary>
      /// <param name="evt">The Event that was raised.</param>
      /// <param name="raisedCount">How many times this alarm has been raised since
      /// the last time it was fully resolved.</param>
      /// <param name="usersAcked">Users who have accepted responsibility for this alarm.</param>
      /// <param name="usersHandled">Users who have accepted responsibility for, and confirmed 
      /// they have resolved the alarm.</param>
      /// <param name="lastUpdateUtc">Last time this alarm was updated.</param>
      public RCAlarm(RCEvent evt, Int32 raisedCount, string [] usersAcked, string [] usersHandled, 
         DateTime lastUpdateUtc)
      {
         // Nulls are rejected here, so Status and the user getters can read Length and call Clone
         // without null checks.
         RCAlarm.ParamNotNull(evt);
         RCAlarm.ParamNotNull(usersAcked);
         RCAlarm.ParamNotNull(usersHandled);

         m_event = evt;
         // The arrays are kept as passed in. The getters hand out clones, so callers cannot change
         // this alarm through what they receive.
         m_usersAcked = usersAcked;
         m_usersHandled = usersHandled;
         m_lastUpdateUtc = lastUpdateUtc;
         m_raisedCount = raisedCount;
      }

      /// <summary>
      /// Returns the unique alarm ID.
      /// See the FormatID() method for more information</summary>
      public string AlarmID
      {
         get
         {
            // The ID is read from the event, not rebuilt with FormatID.
            return m_event.EventID;
         }
      }

      /// <summary>Returns the number of times this alarm has been raised.</summary>
      public Int32 AlarmCount
      {
         get
         {
            return m_raisedCount;
         }
      }

      /// <summary>
      /// Determines the alarm status. This read-only property will return one of
      /// the AlarmState strings in this class. It evaluates the state by examining any
      /// state changes set.
      /// </summary>
      /// <returns>A non-null string value indicating an alarm state.</returns>
      public string Status
      {
         get
         {
            // Acknowledgements are checked first, so an alarm with no acknowledging users reports
            // Unacknowledged even if the handled list is not empty.
            if (m_usersAcked.Length == 0)
            {
               return RCAlarm.AlarmStateUnacknowledged;
            }

            if (m_usersAcked.Length > 0 && m_usersHandled.Length == 0)
            {
               return RCAlarm.AlarmStateAcknowledged;
            }
            // This is reached only when both user lists are non-empty.
            return RCAlarm.AlarmStateHandled;
         }
      }

      /// <summary>
      /// Returns a string array of all users who have acknowledged this alarm.
      /// </summary>
      public String[] UsersAcked
      {
         get
         {
            // Each call returns a new array, so a caller's changes never reach the stored list.
            return m_usersAcked.Clone() as String[];
         }
      }

      /// <summary>
      /// Returns a string array of all users who have acknowledged this alarm, and 
      /// have declared they have corrected it (Handled).
      /// </summary>
      public String[] UsersHandled
      {
         get
         {
            return m_usersHandled.Clone() as String[];
         }
      }

      /// <summary>
      /// Returns the last time this alarm has been modified.
      /// </summary>
      public DateTime LastUpdateUTC
      {
         get
         {
            return m_lastUpdateUtc;
         }
      }

      /// <summary>
      /// Returns the base event object. This event has all information about the raised
      /// event which initiated this alarm.
      /// </summary>
      public RCEvent Event
      {
         get
         {
            return m_event;
         }
      }

      //// The unacknowledged string constant.
      public const String AlarmStateUnacknowledged = "Unacknowledged";
      
      //// The acknowledged string constant.
      public const String AlarmStateAcknowledged = "Acknowledged";

      //// The alarm is handled string constant.
      public const String AlarmStateHandled = "Handled";
   }
}
