namespace Galvoza.Core.Ptz
{
    /// <summary>
    /// Node types in the AllView address words (upper 4 bits of the 16-bit node type/address).
    /// </summary>
    internal sealed class AllViewNodeType
    {
        public const ushort VIRTUAL_PTZ = 2;
        public const ushort SOFTWARE_DEVICE = 14;

        private AllViewNodeType()
        {
        }
    }

    /// <summary>
    /// Preset command byte of AllViewPresetControl.
    /// </summary>
    internal sealed class AllViewPresetOperation
    {
        public const byte GOTO_PRESET = 2;

        private AllViewPresetOperation()
        {
        }
    }

    /// <summary>
    /// Focus and iris command bytes of AllViewLensControl (0x32 - Auto, 0x33 - Manual).
    /// </summary>
    internal sealed class AllViewLensFocusIris
    {
        public const byte FOCUS_AUTO = 0x32;
        public const byte FOCUS_MANUAL = 0x33;
        public const byte FOCUS_CONTROL = 0x33;
        public const byte IRIS_AUTO = 0x32;
        public const byte IRIS_MANUAL = 0x33;

        private AllViewLensFocusIris()
        {
        }
    }
}
