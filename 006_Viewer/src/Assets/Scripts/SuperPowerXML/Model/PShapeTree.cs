namespace SuperPowerXML.Model
{
    using System.Collections.Generic;

    public class PShapeTree
    {
        /// <summary>
        /// Stored, not computed: changes to Shapes or their animations never update it.
        /// </summary>
        private int numberOfEffects;

        /// <summary>
        /// Gets or sets the Shapes
        /// </summary>
        public List<PShape> Shapes { get; set; }

        /// <summary>
        /// Gets or sets the number of animations
        /// </summary>
        public int NumberOfEffects
        {
            get
            {
                return numberOfEffects;
            }
            set
            {
                numberOfEffects = value;
            }
        }

        /// <summary>
        /// Shapes starts empty, and NumberOfEffects starts at 0.
        /// </summary>
        public PShapeTree()
        {
            Shapes = new List<PShape>();
            NumberOfEffects = 0;
        }
    }
}
