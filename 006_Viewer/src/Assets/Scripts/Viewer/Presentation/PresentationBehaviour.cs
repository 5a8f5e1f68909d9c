/*
 * Scene component that starts a presentation and forwards navigation to a PresentationManager.
 * Awake sets the presentation and asset bundle paths through the overridable InitPaths. Start
 * clears previously loaded bundles and assets and packs the serialized scene references into
 * PresentationManagerInitValues. It then creates the manager and starts building the presentation
 * without waiting for it. Static helpers map a shape's BehaviourType either to a control component
 * type or to a component object that carries its data.
 */
using UnityEngine;
using CalraTo.Viewer.Cameras;
using CalraTo.Viewer.Managers;
using CalraTo.Shared;
using CalraTo.Viewer.Presentation.UserInput;
using SuperPowerXML.Model;
using CalraTo.Viewer.Presentation.Controls;
using CalraTo.Viewer.KioskMode;
using CalraTo.Viewer.Presentation.UserInput.Questionnaires;
using CalraTo.Viewer.Presentation.Behaviours;

namespace CalraTo.Viewer.Presentation
{
    public class PresentationBehaviour : MonoBehaviour
    {
        /// <summary>
        /// When set, InitPaths logs the chosen paths.
        /// </summary>
        [SerializeField]
        private bool DEBUG = false;

        //Prefab for slides
        [SerializeField]
        private Canvas m_SlideCanvas;
        [SerializeField]
        private Transform m_SlideParent;
        [SerializeField]
        private Transform m_AssetBundlesParent;
        [SerializeField]
        private GameObject m_SlidePrefab;
        [SerializeField]
        private Camera2D m_Camera2D;
        [SerializeField]
        private Camera3D m_Camera3D;
        [SerializeField]
        private LoadingManager m_LoadingManager;
        [SerializeField]
        private TransitionManager m_TransitionManager;
        [SerializeField]
        private PreloadResourcesManager m_PreloadResourcesManager;
        [SerializeField]
        private UIManager m_UIManager;
        [SerializeField]
        private KioskModeView m_KioskModeView;

        /// <summary>
        /// Overwritten by InitPaths in Awake, so any value set before that is replaced.
        /// </summary>
        [SerializeField]
        protected string m_PresentationPath { get; set; }
        [SerializeField]
        protected string m_AssetBundlesPath { get; set; }
        /// <summary>
        /// Assigned only in Start, so the navigation methods below need Start to have run first.
        /// </summary>
        private PresentationManager m_PresentationManager { get; set; }

        protected virtual void Awake()
        {
            InitPaths();
        }

        /// <summary>
        /// Runs after Awake, so the paths are already set when they are copied into the init
        /// values.
        /// </summary>
        protected virtual void Start()
        {
            // Passing true also unloads objects loaded from the bundles, so nothing from an
            // earlier presentation stays in memory before the new one is built.
            AssetBundle.UnloadAllAssetBundles(true);
            Resources.UnloadUnusedAssets();

            PresentationManagerInitValues initValues = new PresentationManagerInitValues()
            {
                Path = m_PresentationPath,
                AssetBundlesPath = m_AssetBundlesPath,
                SlideParent = m_SlideParent,
                AssetBundlesParent = m_AssetBundlesParent,
                SlidePrefab = m_SlidePrefab,
                Camera2D = m_Camera2D,
                Camera3D = m_Camera3D,
                SlideCanvas = m_SlideCanvas,
                LoadingManager = m_LoadingManager,
                PresentationControlsBehaviour = PresentationControlsBehaviour.Instance,
                TransitionManager = m_TransitionManager,
                PreloadResourcesManager = m_PreloadResourcesManager,
                UIManager = m_UIManager,
                KioskModeView = m_KioskModeView
            };

            m_PresentationManager = new PresentationManager(initValues);
            // Start returns right away, and the build carries on over later frames through the
            // async method.
            BuildPresentationAsync();
        }

        /// <summary>
        /// Subclasses can override this to take the paths from elsewhere; the base version reads
        /// them from Common.
        /// </summary>
        protected virtual void InitPaths()
        {
            m_PresentationPath = Common.CurrentPresentationPath;
            m_AssetBundlesPath = Common.AssetBundlesPath;

            if (DEBUG)
            {
                Debug.Log("Setted path: Presentation path: " + m_PresentationPath + "\n AssetBundles path: " + m_AssetBundlesPath);
            }
        }

        /// <summary>
        /// async void so that Start can launch the build; nothing awaits its completion.
        /// </summary>
        private async void BuildPresentationAsync()
        {
            await m_PresentationManager.BuildPresentation();
        }

        /// <summary>
        /// The async call is not awaited, so this returns before the slide change completes; the
        /// same holds for the next and previous methods.
        /// </summary>
        public void GoToSlide(int id)
        {
            m_PresentationManager.GoToSlideAsync(id);
        }

        public void GoToNextSlide()
        {
            m_PresentationManager.GoToNextSlideAsync();
        }

        public void GoToPreviousSlide()
        {
            m_PresentationManager.GoToPreviousSlideAsync();
        }

        /// <summary>
        /// Clears the answers of the presentation's questionnaire (a button of the scene).
        /// </summary>
        public void ResetQuestionnaire()
        {
            PresentationControlsBehaviour.Instance.SlideManager?.Questionnaire.Reset();
        }

        /// <summary>
        /// Returns the control type to add for a behaviour type, or null for types without a
        /// control here, such as the validation types.
        /// </summary>
        public static System.Type GetControl(BehaviourType type)
        {
            switch (type)
            {
                case BehaviourType.INPUT:
                    return typeof(QuestionnaireTextInput);
                case BehaviourType.OUTPUT:
                    return typeof(QuestionnaireOutput);
                case BehaviourType.CHECKBOX:
                    return typeof(QuestionnaireCheckbox);
                case BehaviourType.RADIO:
                    return typeof(QuestionnaireRadioButton);
                case BehaviourType.SLIDER:
                    return typeof(QuestionnaireSlider);
                case BehaviourType.SENDFORM:
                    return typeof(QuestionnaireSender);
                case BehaviourType.CLOSE:
                    return typeof(PresentationClose);
                case BehaviourType.OPEN:
                    return typeof(OpenAnotherFile);
                case BehaviourType.CANVAS:
                    return typeof(QuestionnaireCanvas);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Any non-null behaviour yields a component, because unknown types fall back to the base
        /// PresentationBehaviourComponent; only null input returns false.
        /// </summary>
        public static bool TryParseComponent(PShapeBehaviour shapeBehaviour, out PresentationBehaviourComponent component)
        {
            component = null;

            if (shapeBehaviour == null)
            {
                return false;
            }

            switch (shapeBehaviour.Type)
            {
                case BehaviourType.INPUT:
                    component = new QuestionnaireTextInputControlComponent(shapeBehaviour);
                    break;
                case BehaviourType.OUTPUT:
                    component = new QuestionnaireTextControlComponent(shapeBehaviour);
                    break;
                // Checkboxes and radio buttons share one selectable component.
                case BehaviourType.CHECKBOX:
                    component = new QuestionnaireSelectableComponent(shapeBehaviour);
                    break;
                case BehaviourType.RADIO:
                    component = new QuestionnaireSelectableComponent(shapeBehaviour);
                    break;
                case BehaviourType.SLIDER:
                    component = new QuestionnaireSliderControlComponent(shapeBehaviour);
                    break;
                case BehaviourType.OPEN:
                    component = new OpenAnotherFileComponent(shapeBehaviour);
                    break;
                case BehaviourType.VALIDATION_REQUIRED:
                    component = new RequiredValidationComponent(shapeBehaviour);
                    break;
                case BehaviourType.VALIDATION_EMAIL:
                    component = new EmailValidationComponent(shapeBehaviour);
                    break;
                case BehaviourType.VALIDATION_VALUE:
                    component = new ValueValidationComponent(shapeBehaviour);
                    break;
                case BehaviourType.CANVAS:
                    component = new QuestionnaireCanvasComponent(shapeBehaviour);
                    break;
                // CLOSE and SENDFORM have controls in GetControl but get the plain base component
                // here.
                default:
                    component = new PresentationBehaviourComponent(shapeBehaviour);
                    break;
            }

            return (component != null);
        }
    }
}
