/*
 * Declares an empty public class that has only a parameterless constructor.
 */
namespace JaldeMex.CCTV.Server
{
    public class RCAlarmDecider
    {
        public RCAlarmDecider()
        {

        }
    }
}
