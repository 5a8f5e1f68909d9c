/*
 * Holds one built slide: its shapes, the questionnaire and control components parsed from their
 * behaviours, and the click-driven step of its animations timeline. Initialize resets it for a
 * slide model, AddShape collects the shapes, and setting IsPrepared records each shape's pose.
 * Before release, SaveHistory writes the slide and shape state into the slide manager's snapshot
 * controller. RestoreSlide reapplies that state to a rebuilt slide with the same ID, and
 * Deinitialize clears shapes, animations and model so the object can be reused.
 */
using System.Collections.Generic;
using System.Linq;
using CalraTo.Viewer.Managers;
using CalraTo.Viewer.Presentation.Animations;
using CalraTo.Viewer.Presentation.Snapshots.Models;
using CalraTo.Viewer.Presentation.UserInput;
using SuperPowerXML.Model;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Slides
{
    /// <summary>
    /// A slide of the presentation: the root of its background and shapes, its click animations and its history.
    /// </summary>
    public class Slide : MonoBehaviour
    {
        private readonly List<Shape> m_Shapes = new List<Shape>();
        /// <summary>
        /// Animations of the step started by the last click that have not yet raised
        /// OnEffectCompleted; while it is not empty, a step is still playing.
        /// </summary>
        private readonly List<AnimationAbstract> m_RunningStep = new List<AnimationAbstract>();
        private SlideManager m_SlideManager;
        private bool m_IsPrepared;

        public int ID { get; set; }

        public bool CanSwipe { get; set; }

        public bool Has3DModel { get; set; }

        public PSlide PSlide { get; private set; }

        public GameObject SlideGO { get; private set; }

        public GameObject Background { get; set; }

        public IEnumerable<Shape> Shapes => m_Shapes;

        /// <summary>
        /// Questionnaire and control components of the slide's shapes by their data key.
        /// </summary>
        public Dictionary<string, List<PresentationBehaviourComponent>> QuestionnaireControlComponents { get; private set; }

        /// <summary>
        /// Gets the slide's timeline component, adding one the first time it is needed.
        /// </summary>
        public AnimationsTimeline AnimationsTimeline => GetComponent<AnimationsTimeline>() ? GetComponent<AnimationsTimeline>() : gameObject.AddComponent<AnimationsTimeline>();

        /// <summary>
        /// The slide starts with animations that do not wait for a click.
        /// </summary>
        public bool HasFirstAnimation
        {
            get
            {
                var animations = AnimationsTimeline.Animations;
                // No animations, or object effects already done, means the slide has no opening
                // animation.
                if (animations.Count == 0 || AnimationsTimeline.AreObjectEffectsDone)
                {
                    return false;
                }

                var first = animations.GetCurrent();
                // True when the animation at the current index has timing and a trigger other than
                // a page click, for example with or after the previous animation.
                return first?.Timing != null && first.Timing.TriggerType != PTiming.PAnimTriggerType.msoAnimTriggerOnPageClick;
            }
        }

        public bool IsPrepared
        {
            get => m_IsPrepared;
            set
            {
                m_IsPrepared = value;
                // Poses are stored only when the slide is marked prepared, so ResetTransform later
                // returns shapes to this pose. Setting false stores nothing.
                if (value)
                {
                    foreach (var shape in m_Shapes)
                    {
                        shape.StoreOriginalTransform();
                    }
                }
            }
        }

        public void Initialize(PSlide pslide, GameObject slideGO, SlideManager slideManager)
        {
            PSlide = pslide;
            SlideGO = slideGO;
            m_SlideManager = slideManager;
            // Clears the shapes and makes a fresh component dictionary, so nothing from a slide
            // this object showed before is kept.
            m_Shapes.Clear();
            QuestionnaireControlComponents = new Dictionary<string, List<PresentationBehaviourComponent>>();
        }

        public void AddShape(Shape shape)
        {
            m_Shapes.Add(shape);

            // Shapes with no model or no behaviours are still kept, but they add no components.
            if (shape.PShape?.Behaviours == null)
            {
                return;
            }

            foreach (var behaviour in shape.PShape.Behaviours)
            {
                if (PresentationBehaviour.TryParseComponent(behaviour, out var component))
                {
                    component.Shape = shape;
                    // A null key is stored under the empty string, so components without a key
                    // share one list.
                    var key = component.Key ?? "";
                    if (!QuestionnaireControlComponents.ContainsKey(key))
                    {
                        QuestionnaireControlComponents.Add(key, new List<PresentationBehaviourComponent>());
                    }

                    QuestionnaireControlComponents[key].Add(component);
                }
            }
        }

        /// <summary>
        /// A click plays the next step of the slide's animations (the animation at the timeline's index and those following
        /// it with or after the previous one); a click while that step still plays completes its started animations.
        /// </summary>
        public void DoObjectAnimation()
        {
            var animations = AnimationsTimeline.Animations;
            if (m_RunningStep.Count > 0)
            {
                // Started animations are those before the timeline's index, or all of them once
                // object effects are done. Example: the step holds animations 2, 3 and 4 and the
                // index is 4; those at 2 and 3 are completed and the one at 4 is left alone.
                int started = AnimationsTimeline.AreObjectEffectsDone ? animations.Count : animations.Index;
                // The list is copied first because, if completing fires OnEffectCompleted at once,
                // its handler removes the animation from m_RunningStep while this loop runs.
                foreach (var animation in m_RunningStep.Where(x => animations.IndexOfValue(x) < started).ToArray())
                {
                    animation.Complete();
                }

                // A click during a running step never starts the next step.
                return;
            }

            // The index is read before the timeline plays, so the step is collected from where it
            // began.
            int first = animations.Index;
            // When the timeline plays nothing, no step is recorded.
            if (!AnimationsTimeline.DoObjectAnimation())
            {
                return;
            }

            // Takes the first animation and each following one not triggered by a page click,
            // stopping at the next on-click animation. Example: triggers click, with-previous,
            // after-previous, click at 0 to 3 with index 0 make animations 0, 1 and 2 the step.
            for (int i = first; i < animations.Count && (i == first || animations.Values[i].Timing.TriggerType != PTiming.PAnimTriggerType.msoAnimTriggerOnPageClick); i++)
            {
                m_RunningStep.Add(animations.Values[i]);
                // Each completion shrinks the running step; the next click plays a new step only
                // once all of them have finished.
                animations.Values[i].OnEffectCompleted += HandleOnStepEffectCompleted;
            }
        }

        private void HandleOnStepEffectCompleted(object sender, System.EventArgs e)
        {
            var animation = (AnimationAbstract)sender;
            // Unsubscribes so the handler runs once for each recorded animation.
            animation.OnEffectCompleted -= HandleOnStepEffectCompleted;
            m_RunningStep.Remove(animation);
        }

        private void ForgetRunningStep()
        {
            // Drops the subscriptions without waiting for completion, so a released slide's
            // animations no longer reach this slide.
            m_RunningStep.ForEach(x => x.OnEffectCompleted -= HandleOnStepEffectCompleted);
            m_RunningStep.Clear();
        }

        public void CompleteFirstAnimations()
        {
            AnimationsTimeline.CompleteFirstAnimation();
        }

        /// <summary>
        /// Keeps the state of the slide (shapes, animation step) in the slide history before the slide is released.
        /// </summary>
        public void SaveHistory()
        {
            // A slide that was never initialized, or was already deinitialized, writes no history.
            if (PSlide == null || m_SlideManager == null)
            {
                return;
            }

            // Slide-level state is whether object effects are done and the timeline's current
            // index.
            var snapshot = new Snapshot(ID)
            {
                AreEffectsDone = AnimationsTimeline.AreObjectEffectsDone,
                ActualAnimationIndex = AnimationsTimeline.Animations.Index
            };

            foreach (var shape in m_Shapes)
            {
                if (shape == null || shape.PShape == null)
                {
                    continue;
                }

                var position = shape.transform.localPosition;
                var rotation = shape.transform.localRotation;
                // Alpha is read from the raw image's material; shapes without one are saved as
                // opaque, 1.
                var material = shape.RawImage?.material;
                // Keyed by the shape ID as a string, so a later shape with the same ID overwrites
                // the entry. Shapes without a timeline are saved as done at index 0.
                snapshot.SnapshotShapes[shape.PShape.ShapeID.ToString()] = new SnapshotShape
                {
                    Position = new SnapshotVector3 { X = position.x, Y = position.y, Z = position.z },
                    Rotation = new SnapshotQuaternion { X = rotation.x, Y = rotation.y, Z = rotation.z, W = rotation.w },
                    Alpha = material != null ? material.color.a : 1f,
                    IsActive = shape.gameObject.activeSelf,
                    AreEffectsDone = !shape.HasAnimationTimeline || shape.AnimationsTimeline.AreObjectEffectsDone,
                    ActualAnimationIndex = shape.HasAnimationTimeline ? shape.AnimationsTimeline.Animations.Index : 0
                };
            }

            // Hands the snapshot to the slide manager's snapshot controller, which RestoreSlide
            // reads back by this slide's ID.
            m_SlideManager.SnapshotController.SetSnapshot(snapshot);
        }

        /// <summary>
        /// Brings a rebuilt slide back to the state kept in its history.
        /// </summary>
        public void RestoreSlide()
        {
            // With no snapshot for this ID, such as a slide not shown before, the built state is
            // left as it is.
            var snapshot = m_SlideManager?.SnapshotController.GetSnapshot(ID);
            if (snapshot == null || PSlide == null)
            {
                return;
            }

            // The slide's index and done flag are set before the shapes so clicks continue from
            // the saved step.
            AnimationsTimeline.Animations.Set(snapshot.ActualAnimationIndex);
            AnimationsTimeline.AreObjectEffectsDone = snapshot.AreEffectsDone;

            foreach (var shape in m_Shapes)
            {
                // Shapes missing from the snapshot keep their built state.
                if (shape == null || shape.PShape == null || !snapshot.SnapshotShapes.TryGetValue(shape.PShape.ShapeID.ToString(), out var state))
                {
                    continue;
                }

                shape.transform.localPosition = new Vector3(state.Position.X, state.Position.Y, state.Position.Z);
                // The snapshot holds position and rotation only; scale stays as built.
                shape.transform.localRotation = new Quaternion(state.Rotation.X, state.Rotation.Y, state.Rotation.Z, state.Rotation.W);
                var material = shape.RawImage?.material;
                if (material != null)
                {
                    // Only alpha is replaced; the material's color channels stay as they are.
                    var color = material.color;
                    color.a = state.Alpha;
                    material.color = color;
                }

                shape.gameObject.SetActive(state.IsActive);

                // Checked first because the AnimationsTimeline property adds a component when it
                // is missing.
                if (shape.HasAnimationTimeline)
                {
                    shape.AnimationsTimeline.Animations.Set(state.ActualAnimationIndex);
                    shape.AnimationsTimeline.AreObjectEffectsDone = state.AreEffectsDone;
                }
            }
        }

        /// <summary>
        /// Forgets the released slide's shapes and animations.
        /// </summary>
        public void Deinitialize()
        {
            // The running step is forgotten before stopping, so any completions raised while
            // stopping no longer reach this slide's handler.
            ForgetRunningStep();
            AnimationsTimeline.StopAnimations();
            AnimationsTimeline.Animations.Clear();
            // SetFirst after Clear puts the index back at the start for the next slide this object
            // shows.
            AnimationsTimeline.Animations.SetFirst();
            AnimationsTimeline.AreObjectEffectsDone = false;
            m_Shapes.Clear();
            QuestionnaireControlComponents = null;
            Background = null;
            PSlide = null;
            Has3DModel = false;
        }
    }
}
