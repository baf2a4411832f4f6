/*
 * Callback taking one string token for a recording tag query.
 */
using System;

namespace JaldeMex.CCTV.UI
{
 
    public delegate void DoRecordingTagQuery(String strToken);

}
