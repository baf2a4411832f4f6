/*
 * Keeps alarms in insertion order while a dictionary maps each AlarmID to its position, giving
 * lookup by id without scanning. Every operation that shifts positions (Insert, RemoveAt and the
 * Remove overloads that call it) rewrites the stored index of each later alarm, so m_idIndex stays
 * in step with m_list. Duplicate ids are refused by the dictionary's Add, which throws before the
 * list is touched.
 */
using System;
using System.Collections.Generic;

using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV
{
  /// <summary>
  /// IList<RCAlarm> that maintains unique ids AND quick indexing
  /// </summary>
  internal sealed class UniqueAlarmList : IList<RCAlarm>
  {
    List<RCAlarm> m_list = new List<RCAlarm>( );

    /// <summary>
    /// Maps AlarmID to its current position in m_list.
    /// </summary>
    Dictionary<string, int> m_idIndex = new Dictionary<string, int>( );

    #region Additional functionality
    public bool Contains( string alarmId )
    {
      return m_idIndex.ContainsKey( alarmId );
    }

    public bool Remove( string alarmId )
    {
      if ( !m_idIndex.ContainsKey( alarmId ) )
        return false;

      int iIndex = m_idIndex[alarmId];
      RemoveAt( iIndex );
      return true;
    }

    public RCAlarm this[string alarmId]
    {
      get
      {
        // Unknown ids give null here, whereas the setter throws for an unknown id.
        if ( !m_idIndex.ContainsKey( alarmId ) )
          return null;

        int iIndex = m_idIndex[alarmId];
        return m_list[iIndex];
      }
      set
      {
        int iIndex = m_idIndex[alarmId];
        m_list[iIndex] = value;
        return;
      }
    }
    #endregion 
    #region IList<RCAlarm> Members

    public RCAlarm this[int index]
    {
      // Out-of-range indexes return null here, but the setter follows List rules and throws.
      get
      {
        // Invalid index?
        if ( index < 0 || index >= m_list.Count )
          return null;

        return m_list[index];
      }
      set
      {
        // Update the list
        m_list[index] = value;

        // Don't need to do anything, since the ID should be the same
      }
    }

    public int IndexOf( RCAlarm alarm )
    {
      if ( !m_idIndex.ContainsKey( alarm.AlarmID ) )
        return -1;

      return m_idIndex[alarm.AlarmID];
    }

    /// <summary>
    /// Example: with [A, B], Insert(1, C) stores C at 1, the list becomes [A, C, B], and the loop
    /// moves B from 1 to 2.
    /// </summary>
    public void Insert( int index, RCAlarm alarm )
    {
      // Insert this into list
      m_idIndex.Add( alarm.AlarmID, index );
      m_list.Insert( index, alarm );

      // Update the indexes for the rest of the values
      for ( int i = index + 1; i < m_list.Count; i++ )
      {
        RCAlarm callLog = m_list[i];
        m_idIndex[callLog.AlarmID] = i;
      }
    }

    /// <summary>
    /// Example: removing index 0 from [A, C, B] leaves [C, B] and the loop renumbers C to 0 and B
    /// to 1; the cost grows with the number of items after index.
    /// </summary>
    public void RemoveAt( int index )
    {
      // Save the id
      RCAlarm alarm = m_list[index];

      // Remove the object
      m_list.RemoveAt( index );
      m_idIndex.Remove( alarm.AlarmID );

      // Update the rest of the indexes
      for ( int i = index; i < m_list.Count; i++ )
      {
        alarm = m_list[i];
        m_idIndex[alarm.AlarmID] = i;
      }
    }

    #endregion

    #region ICollection<RCAlarm> Members

    public void Add( RCAlarm alarm )
    {
      // Save this item
      int index = m_list.Count;
      // Appending needs no renumbering since no existing alarm moves.
      m_idIndex.Add( alarm.AlarmID, index );
      m_list.Insert( index, alarm );
      return;
    }
    public bool Contains( RCAlarm alarm )
    {
      return m_idIndex.ContainsKey( alarm.AlarmID );
    }

    public void CopyTo( RCAlarm[] array, int arrayIndex )
    {
      m_list.CopyTo( array, arrayIndex );
    }

    public bool Remove( RCAlarm alarm )
    {
      if ( !m_idIndex.ContainsKey( alarm.AlarmID ) )
        return false;

      int iIndex = m_idIndex[alarm.AlarmID];
      RemoveAt( iIndex );
      return true;
    }

    public void Clear()
    {
      m_list.Clear();
      m_idIndex.Clear();
      return;
    }
    public int Count
    {
      get { return m_list.Count; }
    }

    public bool IsReadOnly
    {
      get { return false; }
    }

    #endregion

    #region IEnumerable Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator( )
    {
      return m_list.GetEnumerator( );
    }
    #endregion
    #region IEnumerable<RCAlarm> Members

    IEnumerator<RCAlarm> IEnumerable<RCAlarm>.GetEnumerator( )
    {
      return m_list.GetEnumerator( );
    }

    #endregion
  }
}
