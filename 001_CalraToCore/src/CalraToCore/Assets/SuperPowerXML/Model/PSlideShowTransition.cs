namespace SuperPowerXML.Model
{
	/// <summary>
	/// Describes slide translation protperties and behaviour
	/// </summary>
	/// 
	public class PSlideShowTransition
    {
		/// <summary>
		/// A new transition advances on click but not on time until these are changed.
		/// </summary>
		private bool _advanceOnClick = true;
        private bool _advanceOnTime;

        /// <summary>
        /// Defines whether a slide advance on a mouse click
        /// </summary>
        /// 
        public bool AdvanceOnClick { get => _advanceOnClick; set => _advanceOnClick = value; }
		
		/// <summary>
		/// Defines whether a slide advance on user input time
		/// </summary>
		/// 
		public bool AdvanceOnTime { get => _advanceOnTime; set => _advanceOnTime = value; }
		
		/// <summary>
		/// Gets or Sets the advance time of the slide
		/// </summary>
		/// 
		public float AdvanceTime { get; set; }
		
		/// <summary>
		/// Gets or Sets the duration of the slide
		/// </summary>
		/// 
		public float Duration { get; set; }
		
		/// <summary>
		/// Gets or Sets the transition effect
		/// </summary>
		/// 
		public PTransitionEffect TransitionEffect { get; set; }

		/// <summary>
		/// Gets or sets whether the shape is hidden or not
		/// </summary>
		public bool Hidden { get; set; }
    }
}
