namespace Galvoza.NetMedEx.Utility
{
    /// <summary>
    /// Provides an interface to an entity that can serialise its contents.
    /// Note that the creator of the entity still needs to provide a static
    /// helper method with the following signature to deserialise the contents.
    /// 
    /// public static EntityType Deserialise(string serialised);
    /// </summary>
    public interface ISerialisableDataStore
    {
        /// <summary>
        /// Serialise this entity and its objects into a string.
        /// </summary>
        /// <returns></returns>
        string SerialiseStore();

        /// <summary>
        /// Deserialises this entity and its objects from a string.
        /// </summary>
        /// <param name="serialised"></param>
        void DeserialiseStore(string serialised);
    }
}
