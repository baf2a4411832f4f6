using System;

namespace JaldeMex.CCTV.UI
{
  /// <summary>
  /// This message holds all the user information
  /// </summary>
  public class RCUserEventArgs : EventArgs
  {
    private string[] m_userIDs;
    private string[] m_groupIDs;
    private RCUser m_user;
    private RCGroup m_group;
    private object m_state;

    public RCUserEventArgs()
    {
    }
    public RCUserEventArgs( object state )
    {
      m_state = state;
    }

    public RCUser User
    {
      get
      {
        return m_user;
      }

      set
      {
        m_user = value;
        // Setting a user replaces UserIDs with just that user's id. Setting null leaves the old
        // UserIDs in place.
        if ( m_user != null )
          m_userIDs = new string[]{ value.UserID };
      }
    }

    public RCGroup Group
    {
      get
      {
        return m_group;
      }

      set
      {
        m_group = value;
        // Setting a group replaces GroupIDs with that one id. Setting null leaves the old GroupIDs
        // in place.
        if ( m_group != null )
          m_groupIDs = new string[]{ value.GroupID };
      }
    }

    /// <summary>
    /// These are the user ids that need to be updated
    /// </summary>
    public string[] UserIDs
    {
      get
      {
        return m_userIDs;
      }

      set
      {
        m_userIDs = value;
      }
    }

    /// <summary>
    /// These are the group ids that need to be updated
    /// </summary>
    public string[] GroupIDs
    {
      get
      {
        return m_groupIDs;
      }

      set
      {
        m_groupIDs = value;
      }
    }

    public object State
    {
      get
      {
        return m_state;
      }

      set
      {
        m_state = value;
      }
    }
  }
}
