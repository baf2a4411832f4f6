namespace Galvoza.Core.Utilities {
    /// <summary>
    /// An interface for demonstrating PreRemoval and PostRemoval callbacks
    /// </summary>
    public interface ITimedObject {
        /// <summary>
        /// Called before an object is removed; the int result is returned to the remover.
        /// </summary>
        int PreRemoval();
        void PostRemoval();
    }

}
