/*
 * Writes and reads one keyed text entry inside PNG bytes held in memory, using the Pngcs library.
 * Callers set PngData and MetaName first. For Serialize they also set MetaData; Serialize copies
 * the image into a new buffer with the text attached and replaces PngData. Deserialize reads the
 * text stored under MetaName back into MetaData.
 */
using Hjg.Pngcs;
using System.IO;

namespace CalraTo.Serializers
{
    public class PngcsPngMetadataSerializer : IPngMetadataSerializer
    {
        public string MetaName { get; set; }

        public string MetaData { get; set; }

        public byte[] PngData { get; set; }


        /// <summary>
        /// Protected, so instances come only through subclasses such as the basic serializer.
        /// </summary>
        protected PngcsPngMetadataSerializer()
        {
        }

        public void Serialize()
        {
            var input = new MemoryStream(PngData);
            var output = new MemoryStream();

            var reader = new PngReader(input);
            var writer = new PngWriter(output, reader.ImgInfo);
            writer.GetMetadata().SetText(MetaName, MetaData);

            // Pixel rows are copied unchanged, so the output differs from the input only in the
            // added text.
            for (int row = 0; row < reader.ImgInfo.Rows; row++)
            {
                var imageLine = reader.ReadRowInt(row);
                writer.WriteRow(imageLine, row);
            }

            writer.End();

            reader.End();

            // The buffer is read only after writer.End, so PngData holds the finished file.
            PngData = output.ToArray();
        }

        public void Deserialize()
        {
            var reader = new PngReader(new MemoryStream(PngData));
            reader.ReadSkippingAllRows(); // text chunks may follow the image data (Serialize writes them there)
            MetaData = reader.GetMetadata().GetTxtForKey(MetaName);
            reader.End();
        }
    }
}
