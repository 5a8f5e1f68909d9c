namespace SuperPowerXML.Model
{
    /// <summary>
    /// Represents media format
    /// </summary>
    public class PMediaFormat
    {
        /// <summary>
        /// Defines media types
        /// </summary>
        public enum MediaTypeEnum
        {
            /// <summary>
            /// There are more than one types in one slide
            /// </summary>
            ppMediaTypeMixed = -2,

            /// <summary>
            /// Any media except sound or movies
            /// </summary>
            ppMediaTypeOther = 1,

            /// <summary>
            /// A digital sound like an MP3 or Wave file
            /// </summary>
            ppMediaTypeSound = 2,

            /// <summary>
            /// Movies, recorded narration, or video
            /// </summary>
            ppMediaTypeMovie = 3,

            /// <summary>
            /// 0, so MediaType of a new PMediaFormat is Undefined.
            /// </summary>
            ppMediaTypeUndefined = 0,

            ppMediaTypeMedia = 4
        }

        /// <summary>
        /// The parameterless constructor leaves all numbers at 0, Muted false and MediaName null.
        /// </summary>
        public int StartPoint { get; set; }

        public int EndPoint { get; set; }

        public int FadeInDuration { get; set; }

        public int FadeOutDuration { get; set; }

        public bool Muted { get; set; }

        public float Volume { get; set; }

        public string MediaName { get; set; }

        public MediaTypeEnum MediaType { get; set; }

        public PMediaFormat()
        {

        }

        /// <summary>
        /// Stores every value as given, with no clamping or checks.
        /// </summary>
        public PMediaFormat(string mediaName, float volume, bool muted, int startPoint, int endPoint, int fadeInDuration, int fadeOutDuration, PMediaFormat.MediaTypeEnum mediaType)
        {
            this.MediaName = mediaName;
            this.Volume = volume;
            this.Muted = muted;
            this.StartPoint = startPoint;
            this.EndPoint = endPoint;
            this.FadeInDuration = fadeInDuration;
            this.FadeOutDuration = fadeOutDuration;
            this.MediaType = mediaType;
        }
    }
}
