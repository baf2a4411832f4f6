/*
 * Carries a playback command and its argument, with one constructor per argument type. Each
 * constructor that takes a value checks that the action matches it, except the DateTime one, which
 * accepts any action. The Speed and Position getters throw unless the action is Speed or
 * PositionRelative respectively.
 */
using System;


namespace JaldeMex.CCTV.UI
{
  public class PlaybackInfoEventArgs : EventArgs
  {
    private PlayAction m_action;
    private object m_actionData;

    // Used for the speed
    private double m_speed;
    // Used for the position
    private DateTime m_dateTime = DateTime.MinValue;
    /// <summary>
    /// Both position fields start at MinValue and keep it unless their constructor, or for DateTime
    /// the setter, assigns them.
    /// </summary>
    private TimeSpan m_timeSpan = TimeSpan.MinValue;

    public PlaybackInfoEventArgs( PlayAction action )
    {
      // Actions that need an argument are rejected here; for example Speed raises "Expecting
      // double arguments for Speed". Because the object constructor chains here, these three
      // actions can't carry action data either.
      if ( action == PlayAction.PositionAbsolute || action == PlayAction.PositionRelative || action == PlayAction.Speed )
      {
        string param = "";
        if ( action == PlayAction.PositionAbsolute )
          param = "DateTime";
        else if ( action == PlayAction.PositionRelative )
          param = "TimeSpan";
        else
          param = "double";

        throw new ArgumentException( String.Format( "Expecting {0} arguments for {1}", param, action.ToString() ) );
      }
      m_action = action;
    }

    public PlaybackInfoEventArgs( PlayAction action, DateTime dateTime )
    {
      m_action = action;
      m_dateTime = dateTime;
    }

    public PlaybackInfoEventArgs( PlayAction action, TimeSpan position )
    {
      if ( action != PlayAction.PositionRelative )
        throw new ArgumentException( String.Format( "Time span only valid with: {0}", PlayAction.PositionRelative ) );

      m_action = action;
      m_timeSpan = position;
    }

    public PlaybackInfoEventArgs( PlayAction action, double speed )
    {
      if ( action != PlayAction.Speed )
        throw new ArgumentException( String.Format( "Speed only valid with: {0}", PlayAction.Speed ) );

      m_action = action;
      m_speed = speed;
    }

    /// <summary>
    /// The single-action checks run first, so actionData is stored only for actions that take no
    /// typed argument.
    /// </summary>
    public PlaybackInfoEventArgs( PlayAction action, object actionData )
      : this( action )
    {
      m_actionData = actionData;
    }

    public PlayAction Action
    {
      get
      {
        return m_action;
      }
    }

    public double Speed
    {
      get
      {
        if ( m_action == PlayAction.Speed )
          return m_speed;

        throw new Exception( String.Format( "Speed only available for {0}", PlayAction.Speed.ToString() ) );
      }
    }

    public object ActionData
    {
      get
      {
        return m_actionData;
      }
    }

    public DateTime DateTime
    {
      get
      {
        return m_dateTime;
      }
      set
      {
        m_dateTime = value;
      }
    }

    public TimeSpan Position
    {
      get
      {
        // Reading Position for any other action, PositionAbsolute included, throws.
        if ( m_action == PlayAction.PositionRelative )
          return m_timeSpan;

        throw new Exception( String.Format( "Position only available for {0}", PlayAction.PositionAbsolute.ToString() ) );
      }
    }
  }
}
