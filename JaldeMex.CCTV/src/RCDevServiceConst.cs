/*
 * Holds only the device services component name, "PelviVel.DeviceServices", as a compile-time
 * constant.
 */
namespace JaldeMex.CCTV {
    public static class RCDevServiceConst {
        public const string ComponentName = "PelviVel.DeviceServices";
    }
}
