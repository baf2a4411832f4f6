 /*
  * Carries a group ID and a copy of its member user IDs: the constructor clones the array, and
  * UserIDs hands back that copy itself.
  */
 using System;

namespace JaldeMex.CCTV.Client
{
    public class RCGroupMembersEventArgs
        :RCGroupClientEventArgs
    {
        String[] m_userIDs;

        internal RCGroupMembersEventArgs(String groupID, String[] userIDs)
            :base(groupID)
        {
            m_userIDs = userIDs.Clone() as String[];
        }


        public String[] UserIDs
        {
            get{ return m_userIDs; }
        }
    }


}
