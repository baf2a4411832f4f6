/*
 * List of NamedValue with an Add overload that builds the NamedValue from a name and value.
 */
using System.Collections.Generic;
using Galvoza.Core.Data;


namespace JaldeMex.CCTV
{
  internal sealed class NamedValueList : List<NamedValue>
  {
    public void Add( string name, object value )
    {
      Add( new NamedValue( name, value ) );
    }
  }
}
