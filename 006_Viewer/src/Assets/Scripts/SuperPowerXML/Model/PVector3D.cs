/*
 * A mutable 3D vector of three floats. Because it is a class, one instance assigned to several
 * settings is shared, and changing a component through one reference changes it for all.
 */
namespace SuperPowerXML.Model
{
    public class PVector3D
    {
        private float x;

        private float y;

        private float z;

        public float Z
        {
            get
            {
                return z;
            }
            set
            {
                z = value;
            }
        }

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
        /// Leaves all three components at 0.
        /// </summary>
        public PVector3D()
        {
        }

        public PVector3D(float x, float y, float z )
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
