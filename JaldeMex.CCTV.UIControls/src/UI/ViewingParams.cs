using System;
using Galvoza.Core.Data;


namespace JaldeMex.CCTV.UI
{
  /// <summary>
  /// Supported parameters for being able to view a device, event or other viewable item
  /// </summary>
  internal static class ViewingParams
  {
    public static NamedValue[] Convert( params RCParam[] parameters )
    {
      NamedValueList list = new NamedValueList();
      // Only the username and password parameters are mapped. Any other parameter is dropped, and
      // a null array throws.
      foreach ( RCParam p in parameters )
      {
        switch ( p.FullName )
        {
          case "PelviVel.Devices.Param.Username.String":
            list.Add( "username", p.AsString );
            break;

          case "PelviVel.Devices.Param.Password.String":
            list.Add( "password", p.AsString );
            break;
        }
      }

      return list.ToArray();
    }
  }
}
