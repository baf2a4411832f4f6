/*
 * Lens command values 2, 4, 8 and 16, each a distinct bit, plus two named preset numbers.
 */
namespace Galvoza.Core.Ptz {
    public enum ViconCommands : uint {
        FocusFar = 16,
        FocusNear = 8,
        IrisOpen = 4,
        IrisClose = 2
    }

    public enum ViconPresets : uint {
        OpenMenu = 94,
        AutoBaud = 95
    }
}
