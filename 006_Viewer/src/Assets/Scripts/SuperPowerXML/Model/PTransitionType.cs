namespace SuperPowerXML.Model
{
    /// <summary>
    /// Defines slide transition types (kept for the obsolete PTransitionEffect.TransitionType)
    /// </summary>
    public enum PTransitionType
    {
        /// <summary>
        /// The only value, 0, which is also the default.
        /// </summary>
        None
    }
}
