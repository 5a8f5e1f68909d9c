/*
 * Splits one presentation JSON file into a header file and one file per slide, all in the source
 * file's folder. The whole file is read, then deserialized on a worker thread. The slides are
 * detached so that NewPresentation.json holds only the presentation and its SlidesCount. Each
 * slide is then written to NewPresentation-{SlideNumber}.json. Any failure is passed to the log
 * action instead of being thrown.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SuperPowerXML.Model;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CalraTo.PresentationConvertor
{
    public class Convertor
    {
        private Action<string> m_LogAction { get; set; }

        public Convertor(Action<string> logAction)
        {
            m_LogAction = logAction;
        }

        public async Task SplitFileAsync(string path)
        {
            try
            {
                var folderPath = new FileInfo(path).Directory.FullName;

                using (StreamReader sr = new StreamReader(path))
                {
                    string json = await sr.ReadToEndAsync();
                    // An empty file produces no output and no log message.
                    if (!string.IsNullOrEmpty(json))
                    {



                        // Auto type names let derived objects, such as specific toolbox types,
                        // deserialize back to their runtime type.
                        var settings = new JsonSerializerSettings()
                        {
                            TypeNameHandling = TypeNameHandling.Auto,
                            DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
                        };

                        SuperPowerXML.Model.PPresentation presentation = null;

                        await Task.Run(() =>
                        {
                            presentation = JsonConvert.DeserializeObject<SuperPowerXML.Model.PPresentation>(json, settings);
                        });


                        // The slides are kept in a local, and SlidesCount is set before Slides is
                        // cleared; otherwise the count would be lost and the slides would end up
                        // in the header file.
                        var slides = presentation.Slides;
                        presentation.SlidesCount = presentation.Slides.Count;
                        presentation.Slides = null;

                        var serializationSettings = new JsonSerializerSettings()
                        {
                            TypeNameHandling = TypeNameHandling.Auto,
                            DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
                        };

                        using (var sw = new StreamWriter(Path.Combine(folderPath, "NewPresentation.json")))
                        {
                            string pJson = string.Empty;
                            await Task.Run(() => pJson = JsonConvert.SerializeObject(presentation, serializationSettings));

                            await sw.WriteAsync(pJson);
                        }

                        foreach (var slide in slides)
                        {
                            // The file name comes from SlideNumber, so two slides with the same
                            // number write to the same file, and the later one replaces the
                            // earlier.
                            using (var sw = new StreamWriter(Path.Combine(folderPath, $"NewPresentation-{slide.SlideNumber}.json")))
                            {
                                // needed for removing Unity component when writing 3DModelViewer 
                                _ = FixToolboxes(slide);

                                string sJson = string.Empty;
                                await Task.Run(() => sJson = JsonConvert.SerializeObject(slide, serializationSettings));

                                await sw.WriteAsync(sJson);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This also catches JSON that deserializes to null. Files written before the
                // failure remain on disk.
                m_LogAction?.Invoke($"Cannot procees conversion ({ex.Message}).");
            }
        }

        private static PSlide FixToolboxes(PSlide slide) 
        {
            foreach (var shape in slide.ShapeTree.Shapes)
            {
                if (shape.ToolBox?.Type == PDefaultToolBox.ToolBoxType.ModelViewer3D)
                {
                    // Assigns the same object back through an as-cast. If the object is not a
                    // P3DViewerToolBox, the result is null and the shape loses its toolbox.
                    shape.ToolBox = (shape.ToolBox as P3DViewerToolBox);
                }
            }

            return slide;
        }
    }
}
