/*
 * Loads a presentation from disk, builds its slides and assets, and drives slide navigation.
 * LoadPresentationAsync reads NewPresentation.json, first splitting Presentation.json into it when
 * it is missing. LoadSlidesInfoAsync then reads the per-slide NewPresentation-*.json files into
 * m_Presentation.Slides. BuildPresentation runs these steps in a fixed order, starts 2D asset
 * loading, 3D asset loading and slide-tree building side by side, and ends on slide 1. Progress
 * from the 2D and 3D asset controllers, the slide manager and slide-info loading is relayed
 * through one event, OnLoadingAssetProgressChanged, tagged with a ProgressType. Every JSON
 * document is checked with EnsureModelTypes before it is deserialized, so any "$type" it carries
 * must resolve to a model type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalraTo.PresentationConvertor;
using CalraTo.Utils;
using CalraTo.Viewer.AssetBundles;
using CalraTo.Viewer.AssetControllers;
using CalraTo.Viewer.Cameras;
using CalraTo.Viewer.KioskMode;
using CalraTo.Viewer.Managers;
using CalraTo.Viewer.PresentaionUtils;
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Utils;
using SuperPowerXML.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace CalraTo.Viewer.Presentation
{
    public class PresentationManager : IPresentationManager
    {
        public static readonly string PRESENTATION_VIEWER_VERSION = "2_1";
        /// <summary>
        /// Gates the timing messages written by LoadPresentationAsync and BuildPresentation.
        /// </summary>
        public static bool DEBUG = true;
        private static string DEBUG_PREFIX = $"[PresentationManager]";

        public event EventHandler OnLoadingBegan;
        public event EventHandler OnLoadingCompleted;
        public event EventHandler<ProgressEventArgs> OnLoadingAssetProgressChanged;
        public event EventHandler<float> OnLoadingSlidesInfoProgressChanged;
        public event EventHandler OnAssetInstacingStarted;
        public event EventHandler<bool> OnUIArrowsEnabled;

        /// <summary>
        /// These two events are static, so subscribers attach to the class rather than to one
        /// manager instance.
        /// </summary>
        public static event EventHandler OnPresentationConvertBegan;
        public static event EventHandler OnPresentationConvertCompleted;

        public string PresentationPath { get; private set; }
        public string PresentationFolderPath { get; private set; }
        public string AssetBundlesPath { get; private set; }

        public Camera2D Camera2D { get; private set; }
        public Camera3D Camera3D { get; private set; }

        public SlideManager SlideManager { get; private set; }

        private Transform m_SlideParent { get; set; }
        private Transform m_AssetBundlesParent { get; set; }
        private PPresentation m_Presentation { get; set; }
        private _2DAssetController m_2DAssetController { get; set; }
        private _3DAssetController m_3DAssetController { get; set; }
        private AssetBundleManager m_AssetBundleManager { get; set; }
        private TransitionManager m_TransitionManager { get; set; }
        private UIManager m_UIManager { get; set; }

        private PreloadResourcesManager m_PreloadResourcesManager { get; set; }

        public _2DAssetController AssetController2D => m_2DAssetController;


        private LoadingManager m_LoadingManager { get; set; }

        /// <summary>
        /// Wires collaborators together in an order the later calls rely on. The asset controllers
        /// exist before SlideManager, which takes the 2D controller. Progress handlers are attached
        /// before any loading starts. LoadingManager and PresentationControlsBehaviour receive this
        /// instance once SlideManager has been set.
        /// </summary>
        public PresentationManager(PresentationManagerInitValues initValues)
        {
            // The main document always has the fixed name NewPresentation.json inside the
            // presentation folder. ConvertPresentationAsync produces it when it is absent.
            PresentationPath = Path.Combine(initValues.Path, "NewPresentation.json");
            PresentationFolderPath = initValues.Path;
            AssetBundlesPath = initValues.AssetBundlesPath;
            m_SlideParent = initValues.SlideParent;
            m_AssetBundlesParent = initValues.AssetBundlesParent;
            m_TransitionManager = initValues.TransitionManager;

            Camera2D = initValues.Camera2D;
            Camera3D = initValues.Camera3D;

            // The data-binding manager and meeting data manager are shared statics. They are
            // created only when missing, so a later PresentationManager reuses the existing ones.
            if (DataBindingSingleton.InstanceManager == null)
                DataBindingSingleton.InstanceManager = new DataBinding.DataBindingManager();

            if(ViewerData.MeetingDataManager == null)
            {
                ViewerData.MeetingDataManager = new CalraTo.Viewer.MeetingDataManager();
            }

            m_AssetBundleManager = Singleton<AssetBundleManagerBehaviour>.Instance.Manager;

            // Both controllers get the presentation folder as their root. The 3D controller also
            // gets this manager, the asset bundle manager, and the bundle path and parent.
            m_2DAssetController = new _2DAssetController(initValues.Path);
            m_3DAssetController = new _3DAssetController(this, m_AssetBundleManager, 
                initValues.Path, AssetBundlesPath, initValues.AssetBundlesParent);

            SlideManager = new SlideManager(
                initValues.SlidePrefab,
                initValues.Camera2D.Camera,
                m_2DAssetController,
                initValues.SlideCanvas);

            SlideManager.OnBuildSchemeProgressChanged += HandleOnBuildSchemeProgressChanged;

            m_LoadingManager = initValues.LoadingManager;
            m_LoadingManager.Initialize(this);

            m_2DAssetController.OnProgressChanged += HandleOnProgressChanged2D;
            m_3DAssetController.OnProgressChanged += HandleOnProgressChanged3D;

            m_PreloadResourcesManager = initValues.PreloadResourcesManager;
            m_UIManager = initValues.UIManager;

            initValues.PresentationControlsBehaviour.Initialize(this, SlideManager);

            // Any ClearMemory request raised through RenroRixEventHepler is routed to this
            // instance.
            RenroRixNS.RenroRixEventHepler.OnClearMemory += () => ClearMemory();

            KioskModeController = new KioskModeController(ViewerData.UseKioskMode, ViewerData.KioskPIN, initValues.KioskModeView);
        }

        /// <summary>
        /// Fills m_Presentation from NewPresentation.json, converting first when that file is
        /// absent. If the file holds an empty string, m_Presentation is left unchanged. A read or
        /// type-check failure is logged and rethrown to the caller.
        /// </summary>
        public async Task LoadPresentationAsync()
        {
            // When neither NewPresentation.json nor Presentation.json exists, nothing is converted
            // and the StreamReader below throws FileNotFoundException, which the catch logs and
            // rethrows.
            if (!File.Exists(PresentationPath)) await ConvertPresentationAsync();

            var timer = new StopWatch();
            timer.Start();

            try
            {
                var json = "";
                using (StreamReader sr = new StreamReader(PresentationPath))
                {
                    json = await sr.ReadToEndAsync();
                }

                if (!string.IsNullOrEmpty(json))
                {
                    // TypeNameHandling.Auto lets "$type" entries choose concrete subclasses, for
                    // example the toolbox classes that Handle3DAssetsAsync casts to.
                    var deserializeSettings = new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.Auto,
                        DateFormatHandling = DateFormatHandling.IsoDateFormat
                    };

                    // Runs before deserialization, so a document with a disallowed "$type" throws
                    // before any object is built from it.
                    EnsureModelTypes(json);
                    m_Presentation = JsonConvert.DeserializeObject<PPresentation>(json, deserializeSettings);
                }

                var duration = timer.Stop();
                if (DEBUG)
                    Debug.Log($"{DEBUG_PREFIX}: Presentation loaded ({duration}s).");
            }
            catch (Exception e)
            {
                Debug.LogError($"{DEBUG_PREFIX}: Cannot load presentation ({e.Message}).");
                throw;
            }
        }

        /// <summary>
        /// Splits Presentation.json with Convertor.SplitFileAsync and raises the static begin and
        /// complete events around that call. It is expected to write the NewPresentation files read
        /// afterwards.
        /// </summary>
        private async Task ConvertPresentationAsync()
        {
            var path = Path.Combine(PresentationFolderPath, "Presentation.json");
            if (File.Exists(path))
            {
                OnPresentationConvertBegan?.Invoke(this, null);
                var convertor = new Convertor((string log) => Debug.Log($"[PresentationConvertor]: {log}"));
                await convertor.SplitFileAsync(path);
                OnPresentationConvertCompleted?.Invoke(this, null);
            }
        }

        public async Task LoadAssetsAsync()
        {
            m_2DAssetController.Initialize(m_Presentation);
            await m_2DAssetController.LoadAssetsAsync();
        }

        public async Task BuildPresentationSchemeAsync()
        {
            SlideManager.Initialize(m_Presentation, m_SlideParent.gameObject);
            await SlideManager.BuildSlidesRootsAsync();
        }

        public async void BuildSlideAsync(int id)
        {
            await SlideManager.BuildSlideAsync(id);
        }

        /// <summary>
        /// Order matters here. LoadPresentationAsync must finish first, because the width, height
        /// and m_Presentation used by the next calls come from it. Slide links are loaded only
        /// after the slide files have replaced m_Presentation.Slides. Thumbnails are created only
        /// after assets and slide roots are done. CompleteLoading is called before the 3D task is
        /// awaited. Instantiation starts only after that task ends.
        /// </summary>
        public async Task BuildPresentation()
        {
            var timer = new StopWatch();
            timer.Start();
            OnLoadingBegan?.Invoke(this, null);
            await LoadPresentationAsync();
            Singleton<ResourcesManager>.Instance.LoadResources();
            m_PreloadResourcesManager.Initialize(this);
            m_3DAssetController.Initialize(m_Presentation);
            // The transition manager is sized to the presentation's slide width and height, for
            // example 1920 by 1080.
            m_TransitionManager.Initialize(new Vector2(m_Presentation.Width, m_Presentation.Height), SlideManager);

            PreloadResources();

            // The 3D loading task is started here but awaited only near the end, so it overlaps
            // the 2D and slide-scheme work.
            var loading3DAssets = m_3DAssetController.LoadAssetsAsync();

            // Slide-info loading registers 3D assets with m_3DAssetController as it reads slides,
            // while the 3D loading task started above is already running.
            var infoTask = LoadSlidesInfoAsync();
            Camera2D.SetCameraAspectRation(new Vector2(m_Presentation.Width, m_Presentation.Height));
            var loadingAssets = LoadAssetsAsync();
            var buildingScheme = BuildPresentationSchemeAsync();

            await infoTask;
            // Needs the full slide list, so it runs only after infoTask completes.
            SlideManager.LoadPresentationLinks();

            Additional2DElementsHelper.RegisterAdditionalElements(m_Presentation);

            await Task.WhenAll(loadingAssets, buildingScheme);

            // CompleteLoading runs after thumbnails are made and before loading3DAssets is
            // awaited. The 3D task can depend on this call to finish.
            await m_UIManager.CreateThumbnailsAsync();
            m_3DAssetController.CompleteLoading();

            await loading3DAssets;

            OnAssetInstacingStarted?.Invoke(this, null);
            await m_3DAssetController.InstantiateLoadedAssets();

            var duration = timer.Stop();
            if (DEBUG)
                Debug.Log($"Total loading duration: {duration}s.");
            // Not awaited, so OnLoadingCompleted is raised while the first slide may still be
            // building.
            GoToSlideAsync(1);
            OnLoadingCompleted?.Invoke(this, null);
        }

        private async void PreloadResources()
        {
            m_PreloadResourcesManager.PreloadResources();
        }

        /// <summary>
        /// Reads every NewPresentation-*.json file in the presentation folder into a PSlide and
        /// registers its 3D assets. Progress is loaded files over found files, so 3 of 12 reports
        /// 0.25. Empty files still count toward progress but add no slide.
        /// </summary>
        private async Task LoadSlidesInfoAsync()
        {
            // Its own handler is subscribed only for the duration of this method, relaying
            // progress as SLIDE_INFO. It is removed at the end.
            OnLoadingSlidesInfoProgressChanged += HandleOnLoadingSlidesInfoProgressChanged;

            var directoryPath = new FileInfo(PresentationPath).Directory.FullName;

            var filePaths = Directory.GetFiles(directoryPath, "NewPresentation-*.json");

            var slides = new List<PSlide>();

            int loadedCount = 0;
            foreach (var path in filePaths)
            {
                var json = "";
                using (var sr = new StreamReader(path))
                {
                    json = await sr.ReadToEndAsync();
                }

                if (!string.IsNullOrEmpty(json))
                {
                    var deserializeSettings = new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.Auto,
                        DateFormatHandling = DateFormatHandling.IsoDateFormat
                    };

                    EnsureModelTypes(json);
                    var slide = JsonConvert.DeserializeObject<PSlide>(json, deserializeSettings);
                    // Not awaited. 3D registration runs on a pool thread and can finish after the
                    // slide is added and progress is reported.
                    Handle3DAssetsAsync(slide);
                    slides.Add(slide);
                }

                loadedCount++;
                OnLoadingSlidesInfoProgressChanged?.Invoke(this, (float)loadedCount / filePaths.Length);
            }

            // With no slide files, or only empty ones, the Slides read from the main document are
            // kept.
            if (slides != null && slides.Count > 0)
            {
                m_Presentation.Slides = slides;
            }

            OnLoadingSlidesInfoProgressChanged -= HandleOnLoadingSlidesInfoProgressChanged;
        }

        /// <summary>
        /// Walks every property in the JSON tree and requires each "$type" value to resolve through
        /// Type.GetType to a model type. Example: a "$type" naming a PSlide type in the model
        /// assembly passes. An empty value, or one that cannot be resolved, throws
        /// JsonSerializationException. A root that is not an object or array is not checked.
        /// </summary>
        private static void EnsureModelTypes(string json)
        {
            var root = JToken.Parse(json) as JContainer;
            if (root == null)
                return;

            foreach (var property in root.Descendants().OfType<JProperty>())
            {
                if (property.Name != "$type")
                    continue;

                var typeName = (string)property.Value;
                var type = string.IsNullOrEmpty(typeName) ? null : Type.GetType(typeName, false);
                if (type == null || !IsModelType(type))
                    throw new JsonSerializationException($"Type '{typeName}' is not allowed in presentation data.");
            }
        }

        /// <summary>
        /// Decides whether a resolved type may be created from presentation data. Arrays are judged
        /// by their element type. A generic type must come from the same assembly as List&lt;&gt;
        /// or from a model assembly, and each of its arguments must be primitive, string or itself
        /// a model type. For example, List&lt;PSlide&gt; and List&lt;int&gt; pass. Any other type
        /// must be declared in a model assembly.
        /// </summary>
        private static bool IsModelType(Type type)
        {
            if (type.IsArray)
                return IsModelType(type.GetElementType());

            if (type.IsGenericType)
            {
                var definition = type.GetGenericTypeDefinition();
                if (definition.Assembly != typeof(List<>).Assembly && !IsModelAssemblyType(definition))
                    return false;

                return type.GetGenericArguments().All(a => a.IsPrimitive || a == typeof(string) || IsModelType(a));
            }

            return IsModelAssemblyType(type);
        }

        /// <summary>
        /// The model assemblies are the ones that declare PPresentation and PSlide.
        /// </summary>
        private static bool IsModelAssemblyType(Type type)
        {
            return type.Assembly == typeof(PPresentation).Assembly || type.Assembly == typeof(PSlide).Assembly;
        }

        /// <summary>
        /// Scans a slide's shapes on a pool thread and registers every ModelViewer3D toolbox as an
        /// AssetData3D, keyed by the slide number and carrying the toolbox's JSON parameter.
        /// </summary>
        private async void Handle3DAssetsAsync(PSlide slide)
        {
            await Task.Run(() =>
            {
                foreach (var shape in slide.ShapeTree.Shapes)
                {
                    if (shape.ToolBox != null && shape.ToolBox.Type == PDefaultToolBox.ToolBoxType.ModelViewer3D)
                    {
                        var toolbox = shape.ToolBox as P3DViewerToolBox;
                        // The return ends the whole scan of this slide, so shapes after a
                        // mismatched toolbox are not registered.
                        if (toolbox == null)
                        {
                            Debug.LogError("P3DViewer toolbox is null!");
                            return;
                        }

                        var assetData3D = new AssetData3D()
                        {
                            SlideID = slide.SlideNumber,
                            Slide = slide,
                            JsonData = toolbox?.JSONParameter
                        };

                        m_3DAssetController.RegisterAsset(assetData3D);
                    }
                }
            });
        }

        public async void GoToSlideAsync(int id)
        {
            await GoToSlideTaskAsync(id);
        }

        public async void PrepareSildesAsync(int id)
        {
            await SlideManager.PrepareNearSlidesAsync(id);
        }

        /// <summary>
        /// Does nothing when the target is already the current slide. Otherwise it starts the
        /// transition, waits for SlideManager to switch, then moves 3D content from the old slide
        /// to the new one.
        /// </summary>
        private async Task GoToSlideTaskAsync(int id)
        {
            if (SlideManager.ActualSlideID != id)
            {
                var oldID = SlideManager.ActualSlideID;
                m_TransitionManager.BeginTransition();
                await SlideManager.GoToSlideAsync(id);

                Init3DAssetsForSlide(id, oldID);
            }
        }

        /// <summary>
        /// Enables the new slide's 3D content before disabling the old slide's.
        /// </summary>
        public void Init3DAssetsForSlide(int newID, int oldID)
        {
            m_3DAssetController.Enable3D(newID);
            m_3DAssetController.Disable3D(oldID);
        }

        public async void GoToNextSlideAsync()
        {
            // Clamped to 1..slide count. On the last of 5 slides, Clamp(6, 1, 5) gives 5, which
            // equals the current id, so GoToSlideTaskAsync makes no transition. The previous-slide
            // method does the same at slide 1.
            var nextID = Mathf.Clamp(SlideManager.ActualSlideID + 1, 1, m_Presentation.Slides.Count);
            await GoToSlideTaskAsync(nextID);
        }

        public async void GoToPreviousSlideAsync()
        {
            var previousID = Mathf.Clamp(SlideManager.ActualSlideID - 1, 1, m_Presentation.Slides.Count);
            await GoToSlideTaskAsync(previousID);
        }

        /// <summary>
        /// These four handlers translate each source's float progress into one ProgressEventArgs
        /// stream. 2D maps to ATLAS, 3D to ASSET_BUNDLE, the scheme build to BUILD_SCHEME, and
        /// slide info to SLIDE_INFO.
        /// </summary>
        private void HandleOnProgressChanged2D(object sender, float e)
        {
            OnLoadingAssetProgressChanged?.Invoke(this, new ProgressEventArgs { Type = ProgressType.ATLAS, Progress = e });
        }

        private void HandleOnProgressChanged3D(object sender, float e)
        {
            OnLoadingAssetProgressChanged?.Invoke(this, new ProgressEventArgs { Type = ProgressType.ASSET_BUNDLE, Progress = e });
        }

        private void HandleOnBuildSchemeProgressChanged(object sender, float e)
        {
            OnLoadingAssetProgressChanged?.Invoke(this, new ProgressEventArgs { Type = ProgressType.BUILD_SCHEME, Progress = e });
        }

        private void HandleOnLoadingSlidesInfoProgressChanged(object sender, float e)
        {
            OnLoadingAssetProgressChanged?.Invoke(this, new ProgressEventArgs { Type = ProgressType.SLIDE_INFO, Progress = e });
        }

        /// <summary>
        /// Releases 2D assets, waits for the 3D release, then forces a garbage collection and waits
        /// for pending finalizers.
        /// </summary>
        public async void ClearMemory()
        {
            m_2DAssetController.ClearMemory();
            await m_3DAssetController.ClearMemoryAsync();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Starts true. The setter raises OnUIArrowsEnabled only when the value actually changes,
        /// so setting the same value twice notifies once.
        /// </summary>
        private bool m_EnableUIArrows = true;
        public bool EnableUIArrows
        {
            get
            {
                return m_EnableUIArrows;
            }
            set
            {
                if(m_EnableUIArrows != value)
                {
                    m_EnableUIArrows = value;
                    OnUIArrowsEnabled?.Invoke(this, value);
                }
            }
        }

        public IKioskModeController KioskModeController { get; }
    }
}
