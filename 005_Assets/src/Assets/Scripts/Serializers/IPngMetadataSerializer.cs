/*
 * Writes or reads a named metadata text in PNG byte data through Serialize and Deserialize.
 */
using System;

namespace CalraTo.Serializers
{
    public interface IPngMetadataSerializer
    {
        String MetaName { get; set; }
        String MetaData { get; set; }
        byte[] PngData { get; set; }
        void Serialize();
        void Deserialize();
    }
}
