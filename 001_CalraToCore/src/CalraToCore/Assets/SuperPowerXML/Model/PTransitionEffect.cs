/*
 * Describes a slide transition, with the newer Type value beside two obsolete fields kept for
 * older data.
 */
using System;

namespace SuperPowerXML.Model
{
	public class PTransitionEffect
	{
		private PTransitionType transitionType;
		private PEntryEffect entryEffect;
		

		[Obsolete("For backward compatibility")]
		public PTransitionType TransitionType { get => transitionType; set => transitionType = value; }

		[Obsolete("For backward compatibility")]
		public PEntryEffect EntryEffect { get => entryEffect; set => entryEffect = value; }

		/// <summary>
		/// Gets or sets the entry effect
		/// </summary>
		/// 
		public EntryEffect Type { get; set; }

		public PTransitionEffect() { }

		/// <summary>
		/// Fills only the obsolete pair, so Type keeps its default value.
		/// </summary>
		public PTransitionEffect(PTransitionType transitionType, PEntryEffect entryEffect) 
		{
			this.EntryEffect = entryEffect;
			TransitionType = transitionType;
		}
	}
}
