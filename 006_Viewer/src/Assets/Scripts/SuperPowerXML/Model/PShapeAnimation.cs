/*
 * Describes one animation step on a shape: its effect, timing, order within a sequence, exit and
 * trigger flags, after-effect, direction parameters and behaviour list. PSlide gathers these by
 * SequenceIndex and sorts them by AnimationOrder.
 */
using System.Collections.Generic;

namespace SuperPowerXML.Model
{
    public class PShapeAnimation
    {
        private AnimationType _animationType;

        public AnimEffect EffectType;

        public AnimationType AnimationType
        {
            get { return _animationType;}
            set { _animationType = value;}
        }

        public EntryEffect EntryEffect;

        public int RGB { get; set; }

        public PTiming Timing { get; set; }

        public string AfterEffectTexture { get; set; }

        public int AnimationOrder { get; set; }

        public bool Exit { get; set; }
        
        public bool TriggerNextAnimation { get; set; }

        public PAfterEffect AfterEffect{ get; set; }

        public List<PAnimationBehavior> AnimationBehaviours { get; set; }

        public PEffectParameters EffectParameters { get; set; }

        /// <summary>
        /// Null until a trigger shape id is assigned.
        /// </summary>
        public int? TriggerShapeID { get; set; }

        private bool _isInteractive;
        public bool IsInteractive
        {
            get{ return _isInteractive; }
            set{ _isInteractive = value; }
        }

        public int  SequenceIndex { get; set; }

        /// <summary>
        /// Defaults: no entry effect, order 1, not an exit, and no chaining to the next animation;
        /// SequenceIndex stays 0.
        /// </summary>
        public PShapeAnimation()
        {
            EntryEffect = EntryEffect.ppEffectNone;
            AnimationOrder = 1;
            Exit = false;
            TriggerNextAnimation = false;
        }

        /// <summary>
        /// AnimationBehaviours, Timing and EffectParameters are not created here and stay null
        /// until assigned.
        /// </summary>
        public PShapeAnimation(int animationOrder, int sequenceIndex, bool exit, PAfterEffect afterEffect)
        {
            EntryEffect = EntryEffect.ppEffectNone;

            AnimationOrder = animationOrder;
            Exit = exit;
            TriggerNextAnimation = false;
            AfterEffect = afterEffect;
            this.SequenceIndex = sequenceIndex;
        }
    }
}
