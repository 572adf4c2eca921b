namespace TinyTwitter.Common
{
    /// <summary>
    /// An object that writes its own fields for BinarySerializer.WriteObject and reads them back,
    /// in the same order, for BinaryDeserializer.ReadObject.
    /// </summary>
    public interface IBinaryObject
    {
        void SerializeObjectData(BinarySerializer serializer);

        void DeserializeObjectData(BinaryDeserializer deserializer);
    }
}
