/*
 * Wraps a raw device as an IRCTarget for which only a target string, resource id, display name and
 * optional parameters are known. RCGenericTarget validates and stores these and exposes them only
 * through explicit interface members, so callers must reach them via IRCTarget or IRCResource.
 * RCGenericPlayback builds on it by adding a play id and a private GenericClip that holds the clip
 * id and its UTC start and end.
 */
using System;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.UI
{
  /// <summary>
  /// Raw Device, which we know nothing about it
  /// </summary>
  public class RCGenericTarget : IRCTarget
  {
    // Target parameter - needed by CCD
    private string m_target;
    // Resource ID for this raw device target
    private string m_resourceID;
    // Name to display for the target
    private string m_name;
    // Parameters we received
    private RCParam[] m_params = new RCParam[0];

    public RCGenericTarget( string target, string resourceID, string name, params RCParam[] parameters )
    {
      ParamCheck.NotNullOrEmpty( target );
      ParamCheck.NotNullOrEmpty( resourceID );
      ParamCheck.NotNullOrEmpty( name );

      m_resourceID = resourceID;
      m_target = target;
      m_name = name;

      // A caller may pass an explicit null for the params array; the empty array on the field is
      // then kept, so Parameters never returns null. Cloning keeps later changes to the caller's
      // array from reaching this target.
      if ( parameters != null )
        m_params = parameters.Clone( ) as RCParam[];
    }

    #region IRCTarget Members

    string IRCTarget.Target
    {
      get
      {
        return m_target;
      }
    }

    RCParam[] IRCTarget.Parameters
    {
      get
      {
        // Returns a fresh copy on each call so callers can't alter the stored array; the copy is
        // shallow, so the RCParam elements themselves are shared.
        return m_params.Clone( ) as RCParam[];
      }
    }

    #endregion

    #region IRCResource Members

    string IRCResource.ResourceID
    {
      get
      {
        return m_resourceID;
      }
    }
    string IRCResource.Name
    {
      get
      {
        return m_name;
      }
    }

    /// <summary>
    /// We don't care about this - just making sure that there are plenty of leases
    /// </summary>
    int IRCResource.MaxLeaseCount
    {
      get
      {
        // Reports an unlimited lease count, paired with RequiresLease returning false.
        return int.MaxValue;
      }
    }

    bool IRCResource.RequiresLease
    {
      get
      {
        return false;
      }
    }
    #endregion
  }

  public class RCGenericPlayback : RCGenericTarget, IRCPlayback
  {
    string m_playID;
    GenericClip m_clip;

    public RCGenericPlayback( string playID, string clipID,
      DateTime clipStartUtc, DateTime clipEndUtc,
      string target, string resourceID, string name, params RCParam[] parameters )
      : base( target, resourceID, name, parameters )
    {
      // The base constructor has already validated target, resource id and name before these
      // checks run.
      ParamCheck.NotNullOrEmpty( playID );
      ParamCheck.NotNullOrEmpty( clipID );
      ParamCheck.IsValidRange( clipStartUtc, clipEndUtc );

      m_playID = playID;
      m_clip = new GenericClip( clipID, clipStartUtc, clipEndUtc );

    }

    #region IRCPlayback Members

    string IRCPlayback.PlayID
    {
      get
      {
        return m_playID;
      }
    }

    IRCClip IRCPlayback.Clip
    {
      get
      {
        return m_clip;
      }
    }

    private class GenericClip : IRCClip
    {
      string m_clipID;
      DateTime m_startUtc;
      DateTime m_endUtc;
      public GenericClip( string clipID, DateTime startUtc, DateTime endUtc )
      {
        m_clipID = clipID;
        m_startUtc = startUtc;
        m_endUtc = endUtc;
      }
      #region IRCClip Members

      string IRCClip.ClipID
      {
        get
        {
          return m_clipID;
        }
      }

      DateTime IRCClip.StartUtc
      {
        get
        {
          return m_startUtc;
        }
      }

      DateTime IRCClip.EndUtc
      {
        get
        {
          return m_endUtc;
        }
      }

      #endregion
    }

    #endregion
  }
}
