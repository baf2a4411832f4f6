/*
 * Int PTZ XML request kinds; Error is zero, and the others mirror IPTZControl calls.
 */
namespace Galvoza.Core.Ptz {
    public enum PTZXMLType : int {
        Error = 0,
        Control = 1,
        SetAddress = 2,
        SetDirection = 3,
        SetProtocol = 4
    }
}
