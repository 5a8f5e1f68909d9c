/*
 * Describes a transition effect through Type. The TransitionType and EntryEffect pair is still
 * stored but marked Obsolete, so the compiler warns on use.
 */
using System;

namespace SuperPowerXML.Model
{
    public class PTransitionEffect
    {
        private PTransitionType transitionType;

        private PEntryEffect entryEffect;

        [Obsolete("For backward compatibility")]
        public PTransitionType TransitionType
        {
            get
            {
                return this.transitionType;
            }
            set
            {
                this.transitionType = value;
            }
        }

        [Obsolete("For backward compatibility")]
        public PEntryEffect EntryEffect
        {
            get
            {
                return this.entryEffect;
            }
            set
            {
                this.entryEffect = value;
            }
        }

        public EntryEffect Type { get; set; }

        public PTransitionEffect()
        {
        }

        /// <summary>
        /// This constructor sets only the obsolete pair; Type keeps its default value.
        /// </summary>
        public PTransitionEffect(PTransitionType transitionType, PEntryEffect entryEffect)
        {
            this.EntryEffect = entryEffect;
            this.TransitionType = transitionType;
        }
    }
}
