/*
 * Stores an RGBA color as floats. The three-argument constructor normalizes components given on a
 * 0-255 scale to 0-1, and HexColor renders the RGB part as six hex digits.
 */
namespace SuperPowerXML.Model
{
    /// <summary>
    /// Color
    /// </summary>
    public class PColor
    {
        #region Private Fields

        private float r;

        private float g;

        private float b;

        private float a;

        #endregion

        #region Getters and Setters

        public float R
        {
            get
            {
                return r;
            }
            set
            {
                r = value;
            }
        }

        public float G
        {
            get
            {
                return g;
            }
            set
            {
                g = value;
            }
        }

        public float B
        {
            get
            {
                return b;
            }
            set
            {
                b = value;
            }
        }

        public float A
        {
            get		
            {			
                return this.a;		
            }		
            set		
            {			
                this.a = value;		
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The default color is opaque black.
        /// </summary>
        public PColor()
        {
            this.a = 1.0f;
            this.b = this.r = this.g = 0;
        }

        public PColor(float r, float g, float b)
        {
            this.a = 1.0f;
            // Each channel is scaled on its own: values up to 1 are kept and larger ones are
            // divided by 255. For example, (255, 0.5, 128) becomes (1, 0.5, about 0.502). An input
            // of exactly 1 counts as full intensity, not 1/255.
            if (r <= 1)
            {
                this.R = r;
            }
            else
            {
                this.R = r / 255f;
            }

            if (g <= 1)
            {
                this.G = g;
            }
            else
            {
                this.G = g / 255f;
            }

            if (b <= 1)
            {
                this.B = b;
            }
            else
            {
                this.B = b / 255f;
            }
        }

        #endregion

        #region Public Methods and Operators

        public string HexColor
        {
            get
            {
                // Each channel is multiplied by 255 and truncated, so 0.5 gives 127, or "7F".
                // Alpha is left out of the string.
                string red = ((int)(this.r * 255)).ToString("X2");
                string green = ((int)(this.g * 255)).ToString("X2");
                string blue = ((int)(this.b * 255)).ToString("X2");

                return red + green + blue;
            }
        }

        /// <summary>
        /// Compares only R, G and B with exact float equality and ignores alpha. A null argument
        /// throws.
        /// </summary>
        public bool IsEqual(PColor color)
        {
            if (this.R != color.R)
            {
                return false;
            }

            if (this.G != color.G)
            {
                return false;
            }

            if (this.B != color.B)
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
