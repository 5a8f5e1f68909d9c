/*
 * Builds and manages the Unity objects that show a presentation's slides on a 2D canvas.
 * Initialize stores the presentation and the parent object, and BuildSlidesRootsAsync then creates
 * one inactive root per slide, placed side by side at multiples of the presentation width. Slide
 * content is built on demand: PrepareSlidesAsync activates the requested slide and its neighbours,
 * and BuildSlideAsync fills each one with pooled SlideAssets that it positions and scales from
 * atlas data before mapping their animations. Moving to another slide updates m_ActualSlideID,
 * shifts the parent, and makes DestroySlides return the assets of slides outside the active window
 * to the pool. The constructor, Initialize and BuildSlidesRootsAsync must run in that order before
 * any slide is prepared, because m_SlideGOs is only filled by the root-building coroutine.
 */
using CalraTo.Shared;
using LORVALIN.Unity.Loggers;
using CalraTo.Viewer.Interfaces;
using CalraTo.Viewer.Presentation;
using CalraTo.Viewer.Presentation.Animations;
using CalraTo.Viewer.Presentation.Animations.Behaviours;
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Presentation.Slides;
using CalraTo.Viewer.Presentation.Snapshots;
using CalraTo.Viewer.Presentation.UserInput.Questionnaires;
using CalraTo.Viewer.PresentaionUtils._3D;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SuperPowerXML.Model;
using UnityEngine;
using UnityEngine.UI;
using CalraTo.Viewer.AssetControllers;
using CalraTo;
using CalraTo.PoolingSystemNS;

namespace CalraTo.Viewer.Managers
{
	/// <summary>
	/// Centralna trida vykreslovani powerpointu (slidu)
	/// </summary>
	public class SlideManager : IPresentationLinks
    {
        #region Events   

            /// <summary>
            /// Raised with the slide number when BuildSlideAsync finishes without aborting, or by
            /// PrepareSlidesAsync when the requested start slide was already prepared;
            /// GoToSlideAsync waits for this event before showing a slide.
            /// </summary>
            public event EventHandler<int> OnSlidePrepared;
            /// <summary>
            /// Raised once for each slide root that is instantiated, with the fraction of roots
            /// built so far; for 25 slides the values climb by 0.04 and the last call passes 1.
            /// </summary>
            public event EventHandler<float> OnBuildSchemeProgressChanged;
            /// <summary>
            /// Raised by TransitionCompleted, with null event arguments.
            /// </summary>
            public event EventHandler OnTransitionCompleted;
            /// <summary>
            /// Static, so a subscriber hears it from every SlideManager instance; ShowSlide raises
            /// it with the new slide id after the parent has moved and the old neighbours have been
            /// cleared.
            /// </summary>
            public static event EventHandler<int> OnSlideShowed;

        #endregion

        #region Properties & Fields

            #region Public Properties

                /// <summary>
                /// Overall presentation statistics handler.
                /// </summary>
                public PresentationStatisticsHandler PresentationStatisticsHandler { get; private set; } = null;

                /// <summary>
                /// Flag pro jestli jiz probehla inicializace.
                /// </summary>
                public bool IsInitialized { get; private set; } = false;

                /// <summary>
                /// Dictionary slidu. Key: slideId, Value: GameObject slidu.
                /// </summary>
                private Dictionary<int, GameObject> m_SlideGOs { get; set; }

                /// <summary>
                /// Reference na asset controller. Je pouzit pro poreba dat a samotne vykresleni RawImage v UIElementu.
                /// Z asset controlleru je tezena aktualni textura. (Ale to uz je reseny v jednotlivych elementech - update vzdy vrati aktualni texturu)
                /// </summary>
                private _2DAssetController m_AssetController { get; set; }

                /// <summary>
                /// Reference to snapshot controller.
                /// </summary>
                public SnapshotController SnapshotController { get; }=new SnapshotController();

                /// <summary>
                /// Reference na Canvas prostirani vsech slidu. Sama instance je na prefabu slidu.
                /// </summary>
                private Canvas m_SlideCavas { get; set; }

                /// <summary>
                /// Reference na prefab slidu.
                /// </summary>
                private GameObject m_SlidePrefab { get; set; }

                /// <summary>
                /// Parent slidu v hierachii.
                /// </summary>
                private GameObject m_SlideParent { get; set; }

                /// <summary>
                /// Reference na 2D kameru. Je nutne, protoze prostrediu se nastavuje alokovany 2D kamera,
                /// na kterou je nutne predat canvas (odkud pochazi master camera na UI vrstve).
                /// </summary>
                private Camera m_2DCamera { get; set; }

            #endregion
        
            #region Public Propertie

                    /// <summary>
                    /// Vrati slide na zakladne predaneho ID slidu. 
                    /// </summary>
                    public Slide GetSlide(int id)
                    {
                        // Keys are slide numbers starting at 1, so any other id, or any id before
                        // BuildSlidesRootsAsync has run, returns null.
                        if (m_SlideGOs.ContainsKey(id)) return m_SlideGOs[id].GetComponent<Slide>();
                        return null;
                       
                    }

               /// <summary>
                /// Vrati informaci, jestli je dalsi slide pripraveny - jestli obsahuje informaci o dalsim slidu.
                /// </summary>
                public bool NextSlideExsists => m_SlideGOs.ContainsKey(m_ActualSlideID + 1);

                /// <summary>
                /// Vrati informaci, jestli je predchozi slide pripraveny - jestli obsahuje informaci o predchozim slidu.
                /// </summary>
                public bool PreviousSlideExsists => m_SlideGOs.ContainsKey(m_ActualSlideID - 1);

                /// <summary>
                /// Number of neighbours on each side that stay built around the actual slide; with
                /// 1, slides id-1, id and id+1 are kept prepared, and DestroySlides clears
                /// everything outside that window.
                /// </summary>
                public static readonly int ACTIVE_SLIDE_OFFSET = 1;

                /// <summary>
                /// Metoda pro zkonvertovani do listu. 
                /// Komponenetu Slide z kazdeho gameobjectu v dictionary slides.
                /// </summary>
                public List<Slide> Slides
                {
                    // Each read allocates a new list and overwrites m_Slides, so callers should
                    // not keep it expecting later changes; roots without a Slide component are
                    // skipped, and the order follows the dictionary's enumeration.
                    get
                    {
                        m_Slides = new List<Slide>();
                        foreach (var slide in m_SlideGOs.Values)
                        {
                            var slideComponent = slide.GetComponent<Slide>();
                            if (slideComponent != null) m_Slides.Add(slideComponent);
                        }

                        return m_Slides;

                    }
                }

                /// <summary>
                /// Class reprezentujici prezentaci - vsechny slidy.
                /// </summary>
                public PPresentation Presentation { get; private set; } = null;

                public Vector2 SlideSize
                {
                    get
                    {
                        // Returns zero until Initialize has assigned a presentation.
                        if (Presentation == null) return Vector2.zero;
                        return new Vector2(Presentation.Width, Presentation.Height);
                    }
                }



                /// <summary>
                ///  Aktualni slide na kterymn se nachazime.
                /// </summary>
                public int ActualSlideID => m_ActualSlideID;

                /// <summary>
                /// Pouziva se pro znovupouziti dotazniku.
                /// </summary>
                public Questionnaire Questionnaire
                {
                    get
                    {
                        // Created on first access and then reused, so questionnaire components
                        // from every built slide are registered into this one instance.
                        if (m_Questionnaire == null) m_Questionnaire = new Questionnaire();
                        return m_Questionnaire;
                    }
                }

            #endregion

            #region Private Properties And Fields

                private static string DEBUG_PREFIX = "[SlideManager]";

                /// <summary>
                /// Number of roots instantiated before the building coroutine yields a frame; 25
                /// slides yield after the 10th and 20th roots, spreading the work over three
                /// frames.
                /// </summary>
                private const int INSTANCE_STEP = 10;

                private const float OFFSET_X_CONSTANT = 63f;

                private List<Slide> m_Slides;

                /// <summary>
                /// Starts at 0, which matches no slide because ids start at 1, so the first
                /// ShowSlide or PrepareNearSlidesAsync call always counts as a change of slide.
                /// </summary>
                private int m_ActualSlideID;

                private Questionnaire m_Questionnaire;

            #endregion

        #endregion

        #region Public API

            #region Constructor Methods

                /// <summary>
                /// Only stores references and creates empty dictionaries; Presentation stays null
                /// until Initialize, so every method that reads the presentation must wait for it.
                /// </summary>
                public SlideManager(GameObject slidePrefab, Camera camera2D, _2DAssetController assetController, Canvas slideCanvas)
                {
                    PresentationLinks = new Dictionary<string, int>();
                    m_SlideGOs = new Dictionary<int, GameObject>();
                    m_SlidePrefab = slidePrefab;
                    m_2DCamera = camera2D;
                    m_AssetController = assetController;
                    m_SlideCavas = slideCanvas;
                }

            #endregion

            #region Preparation

                /// <summary>
                /// Metoda pro prvotni  inicializaci slide manageru.
                /// </summary>
                public void Initialize(PPresentation presentation, GameObject slideParent)
                {
                    m_SlideParent = slideParent;
                    Presentation = presentation;
                
                    // Each call creates a new GameObject holding the statistics handler; LogSlide
                    // later reads CurrentSlideDuration from it.
                    var presentationStatistics = new GameObject("PresentationStatisticsHandler");
                    PresentationStatisticsHandler = presentationStatistics.AddComponent<PresentationStatisticsHandler>();
                    // BuildSlidesRootsAsync checks this flag before touching Presentation.
                    IsInitialized = true;
                }

                /// <summary>
                /// Metoda ktera asynchronne prida slidy a nastavi jim pocatecni polohy stanovene projektem.
                /// </summary>
                public async Task BuildSlidesRootsAsync()
                {
                    // Without Initialize the call only logs an error, leaves m_SlideGOs empty, and
                    // later lookups find no slides.
                    if (IsInitialized) await BuildSlidesRootsCoroutine();
                    else Debug.LogError(DEBUG_PREFIX + ": Slide manager is not initialized.");
                }

                /// <summary>
                /// Vytvori Canvas rozdeleny na jednotlive slidy podle poctu slidu v prezentaci a rozmeru slidu.
                /// </summary>
                private IEnumerator BuildSlidesRootsCoroutine()
                {
                    int step = 0;
                    int slideCompleted = 0;
                    float overallProgress = 0;

                    // The canvas reference resolution becomes the presentation size. The scaler
                    // matches height (1) when the screen is relatively wider than the slide and
                    // width (0) otherwise, so the whole slide fits. For example, a 1920x1080
                    // screen has a ratio of about 1.78, so any presentation ratio below that
                    // matches height.
                    CanvasScaler slideCanvasScaler = m_SlideCavas.transform.GetComponent<CanvasScaler>();
                    slideCanvasScaler.referenceResolution = new Vector2(Presentation.Width, Presentation.Height);
                    float _canvasRatio = (float)Screen.width / (float)Screen.height;
                    float _referenceResolutionRatio = Presentation.Width / Presentation.Height;
                    slideCanvasScaler.matchWidthOrHeight = _canvasRatio > _referenceResolutionRatio ? 1 : 0;

                    // Runs from 1 to SlidesCount inclusive, so the dictionary keys match the
                    // PSlide.SlideNumber values that BuildSlideAsync looks up.
                    for (int i = 1; i <= Presentation.SlidesCount; i++)
                    {
                        GameObject slideObject = UnityEngine.Object.Instantiate(m_SlidePrefab, m_SlideParent.transform);
                        
                        RectTransform slideObjectRT = slideObject.GetComponent<RectTransform>();

                        slideObject.transform.name = string.Format("slide{0}", i);
						slideObjectRT.localScale = new Vector3(1.001f, 1.003f, 1f);

						// Slide i sits at Width*(i-1): slide 1 at x=0 and slide 3 at 2*Width.
						// ShowSlide moves the parent by the negative of the same amount, which
						// brings the chosen slide to the origin.
						slideObjectRT.anchoredPosition = new Vector3(Presentation.Width * (i - 1), 0, 0);
						slideObjectRT.localRotation = Quaternion.identity;

						// If an id is already present, the existing entry is kept and the new
						// object is not stored in the dictionary.
						if (!m_SlideGOs.ContainsKey(i)) m_SlideGOs.Add(i, slideObject);

                        Slide instantiatedSlide = slideObject.GetComponent<Slide>();
                        // Marked unprepared so that PrepareSlidesAsync builds its content on
                        // demand; the root itself stays inactive until then.
                        instantiatedSlide.IsPrepared = false;
                        instantiatedSlide.CanSwipe = true;
                        // The Slide id equals the dictionary key, so both start at 1.
                        instantiatedSlide.ID = i; // from 1

						slideObject.gameObject.SetActive(false);

						step++;
                        slideCompleted++;

                        // Float division, so 3 of 12 slides gives 0.25 instead of an integer 0.
                        overallProgress = (float)slideCompleted / (float)Presentation.SlidesCount;
                        OnBuildSchemeProgressChanged?.Invoke(this, overallProgress);

                        // Yields only after every INSTANCE_STEP roots; a count below that finishes
                        // within one frame.
                        if (step >= INSTANCE_STEP)
                        {
                            step = 0;
                            yield return null;
                        }
                    }
                }
            #endregion

            #region SetCanSwipe

                /// <summary>
                /// Set if slide can be swiped.
                /// </summary>
                public void SetCanSwipe(int slideID, bool canSwipe)
                {
                    // Unknown ids are ignored without any log message.
                    if (m_SlideGOs.ContainsKey(slideID))
                        m_SlideGOs[slideID].GetComponent<Slide>().CanSwipe = canSwipe;
                }

            #endregion

            #region Build Slide  

                /// <summary>
                /// Mapuje metadata powerpointu do unity vykreslovaciho prostredi - do canvasu (slidu) 2D.
                /// </summary>
                public async Task BuildSlideAsync(int slideIndex)
                {
                    // The id is captured so the build can tell when navigation happened during one
                    // of its awaits. When ActualSlideID changes, the shape loop stops, success
                    // becomes false, the slide stays unprepared, and OnSlidePrepared is not
                    // raised.
                    int startID = ActualSlideID;
                    // Looked up by SlideNumber instead of by list position; when no slide matches,
                    // the method logs an error and returns without raising OnSlidePrepared.
                    PSlide slide = Presentation.Slides.FirstOrDefault(x => x.SlideNumber == slideIndex);

					bool success = true;

					if (slide == null)
                    {
                        Debug.LogError(string.Format("{0}: Slide with id {1} not exsits.", DEBUG_PREFIX, slideIndex));
                        return;
                    }

                    Debug.Log(string.Format("{0}: Building slide id: {1}", DEBUG_PREFIX, slideIndex));

                    // The indexer throws when no root exists for this number, for example when
                    // BuildSlidesRootsAsync has not run.
                    GameObject slideObject = m_SlideGOs[slide.SlideNumber];
                    Slide slideComponent = slideObject.GetComponent<Slide>();
                    // Initialized before the background and the shapes are added, because AddShape
                    // and the later animation mapping work on this component.
                    slideComponent.Initialize(slide, slideObject, this);

                    // The background is created and parented before any shape, so the shapes
                    // become later siblings and are drawn above it by Unity UI ordering.
                    slideComponent.Background = await CreateBackgroundAsync(slideObject, slide); // Pozadi sliu

                    var tempShapes = slide.ShapeTree.Shapes;

                    for (int itemIndex = 0; itemIndex < slide.ShapeTree.Shapes.Count; itemIndex++)
                    {

                        // Checked before each shape, so a slide change during any earlier await
                        // stops the build at the next shape.
                        if (startID != ActualSlideID)
                        {
							success = false;
							Debug.LogError(string.Format("Not at silde {0} shape {1}", slideComponent.ID, tempShapes[itemIndex].Name));
                            break;
                        }

                        // Shapes without an image are logged and get no object.
                        if (tempShapes[itemIndex].Image != null)
                        {
                            AtlasInfo atlasInfo = await m_AssetController.GetAtlasForImage(tempShapes[itemIndex].Image.Name);

                            if (atlasInfo == null)
                            {
                                Debug.LogError("Shape " + tempShapes[itemIndex].Name + " has atlas info!!!");
                                continue;
                            }

                            // Each image shape takes a SlideAsset from the shared pool;
                            // DestroySlides returns these assets to the same pool.
                            SlideAsset slideAsset = await Singleton<PoolingSystem<SlideAsset>>.Instance.GetAsync();
                            
                            // A reused asset may already carry a Shape component from an earlier
                            // slide, which is cleared instead of adding a second one.
                            Shape itemShape = slideAsset.GetComponent<Shape>();

                            if (itemShape == null)
                            {
                                itemShape = slideAsset.gameObject.AddComponent<Shape>();
                            }
                            else
                            {
                                itemShape.Clear();
                            }


                            // The shape is registered with the slide before positioning, and
                            // MapAnimations later walks slide.Shapes to find animation targets and
                            // triggers.
                            itemShape.Initialize(tempShapes[itemIndex], slideComponent);

                            slideComponent.AddShape(itemShape);

                            slideAsset.transform.name = tempShapes[itemIndex].Name == null ? "object" : tempShapes[itemIndex].Name;

                            RectTransform slideAssetRectTransform = slideAsset.GetComponent<RectTransform>();
                            // worldPositionStays is false, so the asset keeps its local values
                            // under the slide instead of keeping its world pose from the pool.
                            slideAssetRectTransform.SetParent(slideObject.transform, false);
                            slideAsset.transform.localPosition = new Vector3();        

                            // Combines the shape's presentation position with the atlas trim
                            // offset; see CalculateItemPosition.
                            Vector2 newPosition = CalculateItemPosition(tempShapes[itemIndex], atlasInfo);         
                            slideAssetRectTransform.anchoredPosition = newPosition;

                            // A missing dimension is derived from the atlas image's original
                            // aspect ratio. For example, width 200 with an original size of
                            // 400x100 gives an aspect of 4 and a height of 50. The result is
                            // written back into the PShape, so a later rebuild sees both values
                            // set.
                            if (tempShapes[itemIndex].Height == 0)
                            {
                                var aspectRatio = (atlasInfo.Info.OriginalSize.x / atlasInfo.Info.OriginalSize.y);
                                tempShapes[itemIndex].Height = tempShapes[itemIndex].Width / aspectRatio;
                            }
                            else if (tempShapes[itemIndex].Width == 0)
                            {
                                // Here the ratio is inverted: original 400x100 gives 0.25, so a
                                // height of 50 yields a width of 200.
                                var aspectRatio = (atlasInfo.Info.OriginalSize.y / atlasInfo.Info.OriginalSize.x);
                                tempShapes[itemIndex].Width = tempShapes[itemIndex].Height / aspectRatio;
                            }
							// The RectTransform takes the shape's full presentation size; the
							// scale set next shrinks it to the trimmed region that the atlas
							// actually holds.
							slideAssetRectTransform.sizeDelta = new Vector2(tempShapes[itemIndex].Width, tempShapes[itemIndex].Height);
                            slideAssetRectTransform.localScale = Vector3.one;

                            // Applied after sizeDelta and after the scale reset to one, and z is
                            // kept at 1.
                            var itemScale = CalculateItemScale(tempShapes[itemIndex], atlasInfo);
							slideAssetRectTransform.localScale = new Vector3(itemScale.x, itemScale.y, slideAssetRectTransform.localScale.z);

                            TweakTransform(slideAssetRectTransform);

                            RawImage slideAssetImage = slideAsset.GetComponent<RawImage>();

							if (atlasInfo == null)
							{
								Debug.LogError("Shape " + tempShapes[itemIndex].Name + " has atlas info!!!");
								continue;
							}

							// Each shape gets its own copy of the atlas material, so setting
							// mainTexture here does not change the shared atlas material.
							Material newMaterial = UnityEngine.Object.Instantiate(atlasInfo.Atlas.Material);
							newMaterial.name = "2DMaterial";

							// The UV rectangle is also stored on the Shape, so the region of the
							// atlas is known without reading the RawImage.
							Rect itemUvs = ComputeUVs(atlasInfo.Info, new Vector2(atlasInfo.Atlas.Texture.width, atlasInfo.Atlas.Texture.height), atlasInfo.Atlas.Size);
							itemShape.UVs = itemUvs;

							slideAssetImage.uvRect = itemUvs;
							slideAssetImage.material = newMaterial;
							slideAssetImage.material.mainTexture = atlasInfo.Atlas.Texture;
                            
							// Pooled assets are activated only after texture, size and position
							// are set.
							slideAsset.gameObject.SetActive(true);
						}
                        else
                        {
                            Debug.LogError("Shape " + tempShapes[itemIndex].Name + " has no image!!!");
                        }
                    }

					// Only a build that was not aborted registers questionnaires, maps animations
					// and reports the slide as prepared.
					if (success)
					{
                        if(slideComponent.QuestionnaireControlComponents != null)
                            Questionnaire.InitializeQuestionnaireComponents(slideComponent.QuestionnaireControlComponents);

						// Mapping runs only after every shape has been added, because interactive
						// animations search slide.Shapes for their trigger shape.
						MapAnimations(slideObject, slideComponent);
						slideComponent.IsPrepared = true;
                        // Raised after IsPrepared is set, so handlers such as the one in
                        // GoToSlideAsync see a finished slide.
                        OnSlidePrepared?.Invoke(this, slide.SlideNumber);
					}
                }

                /// <summary>
                /// Add animations to slides.
                /// </summary>
                private void MapAnimations(GameObject objSlide,Slide slide)
                {
                    // Each shape has its own try/catch, so an exception in one shape's animations
                    // is logged with the slide number and the remaining shapes are still mapped.
                    foreach (Shape shape in slide.Shapes)
                    {
                        try
                        {
                            AddAnimations(slide, shape.PShape.AnimationEffects, shape.gameObject, shape, slide.gameObject);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(string.Format("FICK: {0} slide: {1}", e.Message, slide.PSlide.SlideNumber));
                        }
                    }

                    // The slide timeline is initialized first, then the timeline of each shape
                    // that has one, which holds that shape's interactive animations.
                    InitShapeAnimation(slide.AnimationsTimeline.Animations.Values);
                    foreach (Shape item in slide.Shapes)
                    {
                        if (item.HasAnimationTimeline)
                        {
                            InitShapeAnimation(item.AnimationsTimeline.Animations.Values);
                        }
                    }
                }

                private void AddAnimations(Slide slide, List<PShapeAnimation> panimations, GameObject go, Shape shape,
                    GameObject objSlide)
                {
                    // Shapes without animation effects return early and are never activated.
                    if (panimations == null || panimations.Count == 0)
                        return;

                    GameObject inactiveParrent = null;
                    // An inactive shape object is switched on while its animations are mapped and
                    // switched off again at the end of the mapping call.
                    if (!go.activeInHierarchy)
                    {
                        inactiveParrent = go;
                        inactiveParrent.SetActive(true);
                    }

                    // The synchronous variant is used here, so all animations are mapped within
                    // the current call.
                    AddAnimationsSunchrous(slide, panimations, go, shape, objSlide, inactiveParrent);
                }

                /// <summary>
                /// Coroutine for adding animation.
                /// </summary>
                private IEnumerator AddAnimationsCor(Slide slide, List<PShapeAnimation> panimations, GameObject go, Shape shape,
                    GameObject objSlide, GameObject inactiveParrent)
                {
                    // Coroutine form of the mapping: it yields one frame after each animation that
                    // maps successfully and restores the inactive object at the end.
                    for (int i = 0; i < panimations.Count; i++)
                    {
                        var animation = ExPShapeAnimation.MapToBehaviourAnimations(panimations[i], go, shape,
                            objSlide, new Vector2(Presentation.Width, Presentation.Height));

                        if (animation == null)
                        {
                            Debug.LogWarning("Could not add AnimationAbstract animation.");
                        }
                        else
                        {
                            if (panimations[i].IsInteractive)
                            {
                            // Finds the first shape on the slide whose ShapeID equals the
                            // animation's trigger id.
                            var triggerShape = slide.Shapes.Where(s => s.PShape.ShapeID == panimations[i].TriggerShapeID).FirstOrDefault();

                            triggerShape.AnimationsTimeline.AddAnimation(animation);
                            triggerShape.AnimationsTimeline.AreObjectEffectsDone = true;
                        }
                            else
                            {
                                slide.AnimationsTimeline.AddAnimation(animation);
                            }

                            yield return null;
                        }
                    }

                    // Turns the temporarily activated object off again once all animations are
                    // processed.
                    if (inactiveParrent != null) inactiveParrent.SetActive(false);
                }

                /// <summary>
                /// Synchronous adding animation.
                /// </summary>
                private void AddAnimationsSunchrous(Slide slide, List<PShapeAnimation> panimations, GameObject go, Shape shape,
                    GameObject objSlide, GameObject inactiveParrent)
                {
                    for (int i = 0; i < panimations.Count; i++)
                    {
                        // Each PShapeAnimation is converted into a runtime animation, using the
                        // presentation size as the slide bounds.
                        var animation = ExPShapeAnimation.MapToBehaviourAnimations(panimations[i], go, shape,
                            objSlide, new Vector2(Presentation.Width, Presentation.Height));

                        if (animation == null)
                        {
                            Debug.LogWarning("Could not add AnimationAbstract animation.");
                        }
                        else if (panimations[i].IsInteractive)
                        {
                            // When no shape on the slide has the trigger id, the animated shape
                            // itself becomes the trigger.
                            var triggerShape = slide.Shapes.Where(s => s.PShape.ShapeID == panimations[i].TriggerShapeID).FirstOrDefault();
                            if(triggerShape == null)
                                triggerShape = shape;

                            if (triggerShape != null)
                            {
                                // Interactive animations go on the trigger shape's timeline, which
                                // is also marked as having its object effects done;
                                // non-interactive ones go on the slide timeline.
                                triggerShape.AnimationsTimeline.AddAnimation(animation);
                                triggerShape.AnimationsTimeline.AreObjectEffectsDone = true;
                            }
                            else
                            {
                                Debug.LogError($"Shape not found {panimations[i].TriggerShapeID}");
                            }
                        }
                        else
                        {
                            slide.AnimationsTimeline.AddAnimation(animation);
                        }
                    }
                    // Restores the inactive state set in AddAnimations.
                    if (inactiveParrent != null) inactiveParrent.SetActive(false);
                }

                private void InitShapeAnimation(IList<AnimationAbstract> animations)
                {
                    // InitShape runs on every animation; DefaultBehaviourAnimation instances
                    // additionally apply their default behaviour.
                    for (int i = 0; i < animations.Count; ++i)
                    {
                        animations[i].InitShape();

                        if (animations[i] is DefaultBehaviourAnimation)
                            (animations[i] as DefaultBehaviourAnimation).SetDefaultBehaviour();
                    }
                }
                
                /// <summary>
                /// Asynchronned build the background  of the slide.
                /// </summary>
                private async Task<GameObject> CreateBackgroundAsync(GameObject slideObject, PSlide slide)
                {
                    // The background also comes from the SlideAsset pool, so DestroySlides returns
                    // it together with the shapes.
                    SlideAsset backgroundAsset = await Singleton<PoolingSystem<SlideAsset>>.Instance.GetAsync();

                    backgroundAsset.gameObject.Clear();

                    RectTransform backgroundTransform = backgroundAsset.GetComponent<RectTransform>();

                    backgroundAsset.transform.name = "Background";
                    // SetParent keeps the world pose here, which is why local scale and position
                    // are reset explicitly on the next lines.
                    backgroundTransform.SetParent(slideObject.transform);
                    backgroundTransform.localScale = Vector3.one;
                    backgroundTransform.localPosition = Vector3.zero;
                    backgroundTransform.sizeDelta = new Vector2(Presentation.Width, Presentation.Height);
                    // The pivot is at the top-left corner and the size is the full presentation
                    // size.
                    backgroundTransform.pivot = new Vector2(0f, 1f);

                    RawImage rawImage = backgroundAsset.GetComponent<RawImage>();

                    // The background image is requested before the null checks below; a missing
                    // atlas falls through to the white fallback.
                    AtlasInfo atlasInfo = await m_AssetController.GetBackgroundForImage(slide.Background.BackgroundImage);

                    if (slide != null && atlasInfo != null)
                    {
                        // Unlike the shapes, the background uses the atlas material directly, so
                        // the mainTexture set next is written onto that material itself.
                        rawImage.material = atlasInfo.Atlas.Material;
                        rawImage.material.mainTexture = atlasInfo.Atlas.Texture;

                        var uvs = ComputeUVs(atlasInfo.Info, new Vector2(atlasInfo.Atlas.Texture.width, atlasInfo.Atlas.Texture.height),
                            atlasInfo.Atlas.Size);
                        rawImage.uvRect = uvs;
                    }
                    else
                    {
                        // Without a background atlas, the image keeps its material but with no
                        // texture and a white color, showing as a plain white slide.
                        Material rawImageMaterial = rawImage?.material;
                        if (rawImageMaterial)
                        {
                            rawImageMaterial.mainTexture = null;
                            rawImageMaterial.color = Color.white;
                        }
                    }

                    // Activated in both branches and returned so BuildSlideAsync can store it on
                    // the Slide.
                    backgroundAsset.gameObject.SetActive(true);

                    return backgroundAsset.gameObject;
                }

                /// <summary>
                /// Vypocita novou pozici objektu. 
                /// Vychazi jak se ze souboru Tilesheetu, tak dat ze souboru PresentaionX.xml.
                /// </summary> 
                /// <param name="item"></param>
                /// <param name="atlasInfo"></param>
                /// <returns></returns>
                private Vector2 CalculateItemPosition(PShape item, AtlasInfo atlasInfo)
                {
                    // Converts atlas pixel units into presentation units: atlas values are divided
                    // by the image scale factor times PointToPixel.
                    float _scaleFactor = item.Image.ScaleFactor * Presentation.PointToPixel;
                    Vector2 newPosition = Vector2.zero;

                    if (atlasInfo != null && item != null)
                    {
                        // Takes the part of the original image height not covered by the trim
                        // offset plus the packed size. Original height 100, offset y 10 and size y
                        // 70 give 20, or 10 units with a scale factor of 2. The y value is negated
                        // because the shape's Y is turned into a negative anchored position below
                        // the slide's top.
                        var tempSizeFromAtlas = atlasInfo.Info.OriginalSize.y - (atlasInfo.Info.Offset.y + atlasInfo.Info.Size.y);
                        newPosition = new Vector2(item.Position.X + (atlasInfo.Info.Offset.x / _scaleFactor),
                            -(item.Position.Y + tempSizeFromAtlas / _scaleFactor));
                    }

                    return newPosition;
                }

                /// <summary>
                /// Vypocita novou scale objektu, vychazi jak z dat o Tilesheetu, tak dat ze souboru PresentaionX.xml.
                /// </summary>
                /// <param name="item"></param>
                /// <param name="atlasInfo"></param>
                /// <returns></returns>
                private Vector2 CalculateItemScale(PShape item, AtlasInfo atlasInfo)
                {
                    float _scaleFactor = item.Image.ScaleFactor * Presentation.PointToPixel;

                    float? newWidth = null;
                    float? newHeight = null;

                    // Scale is the packed size in presentation units divided by the shape size.
                    // For example, atlas width 300, scale factor 1.5 and shape width 200 give
                    // 300/1.5/200 = 1.
                    newWidth = atlasInfo?.Info.Size.x / _scaleFactor / item.Width;
                    newHeight = atlasInfo?.Info.Size.y / _scaleFactor / item.Height;

                    // A shape width or height of 0 makes the division infinite, which is logged
                    // but still returned.
                    if (float.IsInfinity(newWidth.Value) || float.IsInfinity(newHeight.Value)) Debug.LogError("Value is infinity... wtf?");

                    float newScaleX = newWidth ?? 1f;
                    float newScaleY = newHeight ?? 1f;

                    // The Vector3 is converted implicitly to the Vector2 return type, which drops
                    // the z value.
                    return new Vector3(newScaleX, newScaleY, 1f);
                }

                /// <summary>
                /// Vypocita UV pro zadany informace.
                /// </summary>
                /// <param name="info"></param>
                /// <param name="realAtlasDimesions"></param>
                /// <param name="atlasDimesions"></param>
                /// <returns></returns>
                public Rect ComputeUVs(AtlasData.Information info, Vector2 realAtlasDimesions, Vector2 atlasDimesions)
                {
                    // atlasDimesions is the atlas's declared size and realAtlasDimesions the
                    // loaded texture's pixel size, so widthRatio rescales to the texture actually
                    // loaded. For example, declared 2048, texture 1024 and region width 512 at x
                    // 256 give a ratio of 2, a width of 0.5 and a left of 0.25.
                    float widthRatio = atlasDimesions.x / realAtlasDimesions.x;
                    float width = info.Size.x / atlasDimesions.x * widthRatio;

                    float heightRatio = atlasDimesions.y / realAtlasDimesions.y;
                    float height = info.Size.y / atlasDimesions.y * heightRatio;

                    float left = info.Position.x / atlasDimesions.x * widthRatio;
                    // The v coordinate is the negated sum of the normalized y and height; y 0 with
                    // a height of 512 in the example above gives 0.5 and a top of -0.5.
                    float top = ((info.Position.y / atlasDimesions.y * heightRatio) + height) * -1;

                    return new Rect(left, top, width, height);
                }

                /// <summary>
                /// Used for further tweaks of slides.
                /// </summary>
                private void TweakTransform(RectTransform transform)
                {
                }

            #endregion 

            #region Preparation And Showing Slides

                /// <summary>
                ///  Pri zmene prezentace v timelinu - vypocita korektni pozice zazadaneho a jeho sousednich slidu.
                /// </summary>
                private async Task PrepareSlidesAsync(int startIndex, int offset)
                {
                    // The start slide is activated and built first. When it is already prepared,
                    // OnSlidePrepared is raised immediately so that waiters in GoToSlideAsync
                    // still receive the event. RestoreSlide runs only after a fresh build.
                    Slide slideComponent;

                    if (m_SlideGOs.ContainsKey(startIndex))
                    {
                        GameObject current = m_SlideGOs[startIndex];
                        current.gameObject.SetActive(true);
                        slideComponent = current.GetComponent<Slide>();
                       
                        if (!slideComponent.IsPrepared)
                        {
                            await BuildSlideAsync(startIndex);
                            slideComponent.RestoreSlide();
                        }
                        else
                        {
                            OnSlidePrepared?.Invoke(this, startIndex);
                        }
                    }

                    // Clamped to 1: start 1 with offset 1 gives 1 and skips the loop, start 5
                    // gives 4, and offset 0 also skips it.
                    int minIndex = Mathf.Clamp(startIndex - offset, 1, startIndex);

                    if (minIndex < startIndex)
                    {
                        for (int i = minIndex; i < startIndex; i++)
                        {
                            if (m_SlideGOs.ContainsKey(i))
                            {
                                GameObject before = m_SlideGOs[i];
                                before.gameObject.SetActive(true);

                                slideComponent = before.GetComponent<Slide>();

								// Neighbours that are already prepared are only activated;
								// unprepared ones are built one after another, each awaited.
								if (!slideComponent.IsPrepared)
								{
                                    await BuildSlideAsync(i);
                                    slideComponent.RestoreSlide();
                                }
							}
                        }
                    }

                    // Clamped to the slide count: start 5, offset 1 and 10 slides give 6, while
                    // the last slide skips the loop. The loop starts at startIndex itself, which
                    // the IsPrepared check skips when its build completed.
                    int maxIndex = Mathf.Clamp(startIndex + offset, startIndex, Presentation.Slides.Count);

                    if (maxIndex > startIndex)
                    {
                        for (int i = startIndex; i <= maxIndex; i++)
                        {

                            if (m_SlideGOs.ContainsKey(i))
                            {
                                GameObject after = m_SlideGOs[i];
                                after.gameObject.SetActive(true);

                                slideComponent = after.GetComponent<Slide>();

								if (!slideComponent.IsPrepared)
								{
									await BuildSlideAsync(i);
									slideComponent.RestoreSlide();
								}
							}
                        }
                    }
                }

            #endregion

            #region Moving Between Slides

                /// <summary>
                /// Pred prechodem mezi slidy pres menu, je o slidu - daneho indexu zazadano jeho sestaveni,
                /// po sestaveni je zobrazen mezi ostatnimi slidy.
                /// </summary>
                public async Task GoToSlideAsync(int id)
                {
                    // The handler removes itself once the prepared event for this id arrives, then
                    // shows that slide. Preparing with offset 0 builds only the target; its
                    // neighbours are built afterwards by ShowSlide through
                    // PrepareSlidesAfterShowAsync.
                    EventHandler<int> handler = null;
                    // Event raised prepared - in case, that selected slide was not prepared yet.
                    handler = (s, preparedID) =>
                    {
                        if (preparedID == id)
                        {
                            ShowSlide(id);
                            OnSlidePrepared -= handler;
                        }
                    };

                    // Subscribed before preparing, because an already prepared slide raises the
                    // event synchronously inside PrepareSlidesAsync.
                    OnSlidePrepared += handler;

                    // When slide is prepared... raise event.
                    await PrepareSlidesAsync(id, 0);
                }

                /// <summary>
                /// Check if next slide exsists.
                /// </summary>
                public bool HasNextSlide(int id)
                {
                    // Only checks that a root exists, not that the slide is prepared.
                    return m_SlideGOs.ContainsKey(id + 1);
                }

                /// <summary>
                /// Check if previous slide exsists.
                /// </summary>
                public bool HasPreviousSlide(int id)
                {
                    return m_SlideGOs.ContainsKey(id - 1);
                }

                public bool HasNextSlide()
                {
                    return HasNextSlide(m_ActualSlideID);
                }

                public bool HasPreviousSlide()
                {
                    return HasPreviousSlide(m_ActualSlideID);
                }

                /// <summary>
                /// Pri zadosti o prepnuti slidu v timelinu - je nejrpve tazeno, zdali je zazadany slide jiz pripraven, 
                /// pokud ne, je sestaven a asynchnronne vykreslen a naslene zobrazen.
                /// </summary>
                public async Task PrepareNearSlidesAsync(int id)
                {
                    // Changes the actual id without moving the parent or raising events, then
                    // clears slides outside the new window around the old index, and finally
                    // builds the new window.
                    if (m_ActualSlideID != id)
                    {
                        int oldIndex = m_ActualSlideID;
                        m_ActualSlideID = id;

                        // Runs after m_ActualSlideID is updated, because DestroySlides keeps every
                        // slide inside the window around the actual id.
                        DestroySlides(oldIndex, ACTIVE_SLIDE_OFFSET);
                    }

                    // Runs even when the id did not change, so any slide in the window that is
                    // still unprepared gets built.
                    await PrepareSlidesAsync(id, ACTIVE_SLIDE_OFFSET);
                }

                /// <summary>
                /// Vydy jde o presun na dalsi slide - je zapsana statistika o danem slidu.
                /// </summary>
                private void ShowSlide(int id)
                {
                    // Showing the slide that is already actual does nothing: no movement, no
                    // logging and no event.
                    if (m_ActualSlideID != id)
                    {
                        int oldIndex = m_ActualSlideID;
                        m_ActualSlideID = id;

                        // Moves the parent so that the chosen slide lands at x=0; for id 3 and a
                        // width of 1024 the parent goes to -2048.
                        m_SlideParent.GetComponent<RectTransform>().anchoredPosition = new Vector2(Presentation.Width * (id - 1) * -1, 0f);

                        // Called after the id changes, so the logged slide number and the
                        // first-animation check use the new slide.
                        TransitionCompleted();

                        // Clears slides around the old index that now fall outside the window
                        // around the new id.
                        DestroySlides(oldIndex, ACTIVE_SLIDE_OFFSET);

                        OnSlideShowed?.Invoke(this, id);

                        // Not awaited, so ShowSlide returns before the neighbours are built.
                        PrepareSlidesAfterShowAsync(id);
                    }
                }

                private async void PrepareSlidesAfterShowAsync(int id)
                {
                    await PrepareSlidesAsync(id, ACTIVE_SLIDE_OFFSET);
                }
                
                /// <summary>
                /// Check, whether the requested slide is prepared.
                /// </summary>
                public bool GetIsSlidePrepared(int slideID)
                {
                    // True only when a root exists and its slide has finished building.
                    return m_SlideGOs.ContainsKey(slideID) && m_SlideGOs[slideID].GetComponent<Slide>().IsPrepared;
                }

            #endregion

            #region Moving Slides

                /// <summary>
                ///  Destroy all slides after slide set by param offset.
                /// </summary>
                public void DestroySlides(int slideIndex, int offset)
                {
                    // Scans the window around slideIndex and clears only ids outside the window
                    // around m_ActualSlideID. Moving from 5 to 6 with offset 1 scans 4..6 and
                    // clears only 4; jumping from 5 to 9 clears 4, 5 and 6.
                    int min = Mathf.Clamp(slideIndex - offset, 1, slideIndex);
                    int max = Mathf.Clamp(slideIndex + offset, slideIndex, Presentation.Slides.Count);

                    for (int i = min; i <= max; i++)
                    {
                        if (i < m_ActualSlideID - offset || i > m_ActualSlideID + offset)
                        {
                            if (m_SlideGOs.ContainsKey(i))
                            {
                                GameObject slideObject = m_SlideGOs[i];
                                Slide component = slideObject.GetComponent<Slide>();

                                // The flag is reset and history saved before the children go away,
                                // so the next preparation rebuilds the slide and restores it
                                // through RestoreSlide.
                                component.IsPrepared = false;
                                component.SaveHistory();

                                // Includes inactive SlideAssets, so hidden shapes and the
                                // background are returned to the pool too.
                                var slideAssets = slideObject.transform.GetComponentsInChildren<SlideAsset>(true);
                                for(var j = 0 ; j < slideAssets.Length ; ++j)
                                    Singleton<PoolingSystem<SlideAsset>>.Instance.ReturnToPool(slideAssets[j]);

                                // Object.Destroy takes effect at the end of the frame, so
                                // childCount stays stable while this loop runs.
                                for (int j = 0; j < slideObject.transform.childCount; j++)
                                    UnityEngine.Object.Destroy(slideObject.transform.GetChild(j).gameObject);

								component.Deinitialize();
								// The root stays in m_SlideGOs but becomes inactive and
								// unprepared, ready to be built again.
								slideObject.gameObject.SetActive(false);
                            }
                        }
                    }
                }

            #endregion

            #region Useful Methods

                /// <summary>
                /// Vrati aktualni složku slidu. GameObject rodicovsky pro vsechny objekty, ktere patri - slayi v timelinu.
                /// </summary>
                public Slide GetActualSlide()
                {
                    // Throws while m_ActualSlideID is still 0 or matches no root.
                    return m_SlideGOs[m_ActualSlideID].GetComponent<Slide>();
                }

            #endregion

        #endregion

    #region IPresentation Methods

            #region Per-slide Animations

                public void DoSlideAnimation()
                {
                    // Starts the next object animation on the actual slide; like GetActualSlide,
                    // it throws when no actual slide exists.
                    m_SlideGOs[ActualSlideID].GetComponent<Slide>().DoObjectAnimation();
                }

                public void CompleteSlideAnimation()
                {
                    // Completes the first animations of the actual slide.
                    m_SlideGOs[ActualSlideID].GetComponent<Slide>().CompleteFirstAnimations();
                }

            #endregion

            #region On Transition Completed
                /// <summary>
                /// Vysledek prechodu mezi slidy.
                /// Zapise hodnoty pro logovani prezentace.
                /// </summary>
                public void TransitionCompleted()
                {
                    // id prezentace | cislo verze | číslo slidu | akce
                    LogSlide(Common.SelectedPresentationId, Common.SelectedPresentationVersion, ActualSlideID, false);
					// The coroutine runs on the PresentationControlsBehaviour singleton, because
					// SlideManager is not a MonoBehaviour and cannot start coroutines itself.
					OnTransitionCompleted?.Invoke(this, null);


                    // Wait 0.5s before start of visihility animation of first animations
                    Singleton<PresentationControlsBehaviour>.Instance.StartCoroutine(TransitionCompletedCor());
                }

				private IEnumerator TransitionCompletedCor()
				{
                    // Only slides that have a first animation wait and then play it.
                    if (GetActualSlide().HasFirstAnimation == true)
                    {
                        yield return Singleton<PresentationControlsBehaviour>.Instance
                            .StartCoroutine(DoFirstAnimationCor());
                    }

                    yield break;
				}

                /// <summary>
                /// Waits half a second by default, then triggers the animation through the
                /// singleton's SlideManager instead of this instance.
                /// </summary>
                private IEnumerator DoFirstAnimationCor(float waitSeconds = .5f)
				{
					// Wait 0.5s before start of visihility animation of first animations
					yield return new WaitForSeconds(waitSeconds);

					// Do first animations
					Singleton<PresentationControlsBehaviour>.Instance.SlideManager.DoSlideAnimation();
				}

            #endregion

            #region Log Slide
                

                /// <summary>
                /// Ulozi zadane data slidu o prezentaci. 
                /// loguje se event o dane prezentaci a slidu + zapise statistiku o prezentaci.
                /// </summary>
                private void LogSlide(int presentationId, int presentationVersion, int IDSlide, bool lastSlide)
                {
                    // Uses the last-slide event name only when lastSlide is true;
                    // TransitionCompleted always passes false.
                    string eventName = JalbetoLogger.PRESENTATION_PAGE;

                    if (lastSlide)
                    {
                        eventName = JalbetoLogger.PRESENTATION_LAST_SLIDE;
                    }

                    // The analytics event carries only the slide number; presentation id and
                    // version go to the statistics call below.
                    Dictionary<string, object> eventParams = new Dictionary<string, object>()
                {
                    { "Slide", IDSlide },
                };
                    LORVALIN.Unity.Loggers.AnalyticLogger.LogEvent(eventName, eventParams);

                        var actionType = PresentationStatisticsActionsEnum.GoToSlide;

                        // Rounded with Math.Round's default to-even rule, so 12.5 becomes 12 and
                        // 13.5 becomes 14.
                        var duration = (int?) Math.Round(this.PresentationStatisticsHandler.CurrentSlideDuration);

                        // Skipped without error when no meeting statistic manager is set.
                        ViewerData.MeetingStatisticManager?.CreatePresentationStatictic(actionType,
                            presentationId, presentationVersion, IDSlide, duration);
                }
               
                
                #endregion

        #endregion

        #region IPresentationLinks

            /// <summary>
            /// Starts as an empty dictionary from the constructor until LoadPresentationLinks
            /// replaces it.
            /// </summary>
            public Dictionary<string, int> PresentationLinks { get; set; }

            public void LoadPresentationLinks()
            {
                // Replaces the whole dictionary and reads Presentation, so it needs Initialize to
                // have run first.
                PresentationLinks = SOLVIVIA_PresentationLinkLoader.LoadLinks(Presentation);
            }

        #endregion
    }

}
