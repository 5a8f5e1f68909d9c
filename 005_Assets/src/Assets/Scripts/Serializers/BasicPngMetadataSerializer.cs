/*
 * Makes the PNG text serializer, whose own constructor is protected, publicly constructible
 * without changing its behavior.
 */
namespace CalraTo.Serializers
{
    public class BasicPngMetadataSerializer : PngcsPngMetadataSerializer
    {

    }
}
