/*
 * Contract for looking up a resource's information by its resource ID.
 */
using JaldeMex.CCTV.Utility;

namespace JaldeMex.CCTV.Server
{
  public interface IRCResContainer
  {
    IRCResource GetResourceInfo(string resourceID);
  }
}
