/*
 * Checks that Convertor.SplitFileAsync splits a presentation JSON into a head file without slides
 * plus one file per slide. It uses Newtonsoft.Json with automatic type names so tool box subtypes
 * survive the round trip. A three-slide presentation is built in memory, written to a temporary
 * folder and split. Each written slide is then compared with a freshly built one by re-serializing
 * both.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CalraTo.PresentationConvertor;
using Newtonsoft.Json;
using SuperPowerXML.Model;
using Xunit;

namespace CalraTo.Tests
{
    public class ConvertorTests
    {
        /// <summary>
        /// TypeNameHandling.Auto writes $type wherever the runtime type differs from the declared
        /// one, as with ToolBox subtypes. The same settings must be used for reading, or the $type
        /// entries go unused.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
        };

        /// <summary>
        /// Each slide n gets a picture shape built with n*10, carrying an animation of order n. It
        /// also gets a media shape built with n*10+1. That shape's tool box is a 3D viewer on slide
        /// 2 and a fade vanish over 1 and 2 on the others.
        /// </summary>
        private static PPresentation MakePresentation()
        {
            var presentation = new PPresentation { Width = 960, Height = 540 };
            for (int n = 1; n <= 3; n++)
            {
                var slide = new PSlide { SlideNumber = n, ThumbnailName = $"thumb{n}.png" };
                var shape = new PShape(n * 10, 5, 6, 100, 50, PShapeType.msoPicture) { Image = new PImage($"img{n}.png") };
                shape.AnimationEffects.Add(new PShapeAnimation { SequenceIndex = 1, AnimationOrder = n });
                slide.ShapeTree.Shapes.Add(shape);
                slide.ShapeTree.Shapes.Add(new PShape(n * 10 + 1, 0, 0, 10, 10, PShapeType.msoMedia)
                {
                    ToolBox = n == 2
                        ? new P3DViewerToolBox { Type = PDefaultToolBox.ToolBoxType.ModelViewer3D, JSONParameter = "{\"model\":\"car\"}" }
                        : new PVanishToolBox { Type = PDefaultToolBox.ToolBoxType.Vanish, VanishType = PVanishToolBox.EnVanishType.Fade, GroupShapesID = new List<int> { 1, 2 } }
                });
                presentation.Slides.Add(slide);
            }
            return presentation;
        }

        private static string NewFolder()
        {
            // A random name per call keeps runs from sharing files.
            var folder = Path.Combine(Path.GetTempPath(), "calrato-convertor-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public async Task SplitFileWritesPresentationAndOneFilePerSlide()
        {
            var folder = NewFolder();
            var source = MakePresentation();
            var json = JsonConvert.SerializeObject(source, Settings);
            // The $type entry shows that the subtype name is written, with Assembly-CSharp as its
            // assembly.
            Assert.Contains("SuperPowerXML.Model.P3DViewerToolBox, Assembly-CSharp", json);
            File.WriteAllText(Path.Combine(folder, "Presentation.json"), json);
            var log = new List<string>();

            // Convertor reports problems through the callback it is given, so an empty log means
            // none were reported.
            await new Convertor(log.Add).SplitFileAsync(Path.Combine(folder, "Presentation.json"));

            Assert.Empty(log);
            // The head keeps Width and SlidesCount, but its Slides is null.
            var head = JsonConvert.DeserializeObject<PPresentation>(File.ReadAllText(Path.Combine(folder, "NewPresentation.json")), Settings);
            Assert.Null(head.Slides);
            Assert.Equal(3, head.SlidesCount);
            Assert.Equal(960, head.Width);
            // MakePresentation is called again for the expected slides. Each
            // NewPresentation-n.json is compared by serializing both sides with the same settings,
            // so values, order and type names must all match.
            foreach (var slide in MakePresentation().Slides)
            {
                var written = File.ReadAllText(Path.Combine(folder, $"NewPresentation-{slide.SlideNumber}.json"));
                var back = JsonConvert.DeserializeObject<PSlide>(written, Settings);
                Assert.Equal(JsonConvert.SerializeObject(slide, Settings), JsonConvert.SerializeObject(back, Settings));
            }
            // On slide 2, the media shape at index 1 comes back as P3DViewerToolBox with its JSON
            // parameter unchanged.
            var viewer = JsonConvert.DeserializeObject<PSlide>(File.ReadAllText(Path.Combine(folder, "NewPresentation-2.json")), Settings);
            Assert.Equal("{\"model\":\"car\"}", Assert.IsType<P3DViewerToolBox>(viewer.ShapeTree.Shapes[1].ToolBox).JSONParameter);
        }
    }
}
