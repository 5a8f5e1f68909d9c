/*
 * A mutable 2D vector of two floats. Because it is a class, one instance assigned in two places is
 * shared, and changing X through one reference changes it for both.
 */
namespace SuperPowerXML.Model
{
    /// <summary>
    /// Vector
    /// </summary>
    public class PVector2D
    {
        private float x;

        private float y;

        public float Y
        {
            get
            {
                return y;
            }

            set
            {
                y = value;
            }
        }

        /// <summary>
        /// Gets or sets the X part of the vector
        /// </summary>
        public float X
        {
            get
            {
                return x;
            }

            set
            {
                x = value;
            }
        }

        /// <summary>
        /// Leaves both components at 0.
        /// </summary>
        public PVector2D()
        {
        }

        public PVector2D(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}
