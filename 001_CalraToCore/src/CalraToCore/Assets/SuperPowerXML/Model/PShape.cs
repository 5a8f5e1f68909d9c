using System;
using System.Collections.Generic;

namespace SuperPowerXML.Model
{
	/// <summary>
	/// A simple primitive style shape
	/// </summary>
	///
	public class PShape
	{
		/// <summary>
		/// Created on first read by AnimationEffects, so that getter never returns null, even after
		/// null has been assigned.
		/// </summary>
		private List<PShapeAnimation> _animationEffects;

		/// <summary>
		/// Gets or Sets the text settings
		/// </summary>
		/// 
		public PTextBody TextBody { get; set; }

		/// <summary>
		/// Gets or Sets the current actual Position of the shape
		/// </summary>
		/// 
		public PVector2D Position { get; set; }

		/// <summary>
		/// Gets or Sets the original Position parameter
		/// </summary>
		/// 
		public PVector2D OriginalPosition { get; set; }
        /// <summary>
        /// Declared as the base type. With TypeNameHandling.Auto, the JSON records the concrete
        /// toolbox type whenever it differs from this one.
        /// </summary>
        public PDefaultToolBox ToolBox { get; set; }


        /// <summary>
        /// Gets or Sets the Hyperlink
        /// </summary>
        /// 
        public PHyperlink Hyperlink { get; set; }
		/// <summary>
		/// Gets or Sets the Height of the shape
		/// </summary>
		/// 
        public float Height { get; set; }
		/// <summary>
		/// Gets or Sets the Width of the shape
		/// </summary>
		/// 
		public float Width { get; set; }


        public PImage Image { get; set; }

		/// <summary>
		/// Gets or Sets the type of the shape
		/// </summary>
		/// 
		public PShapeType Type { get; set; }

		/// <summary>
		/// Gets or Sets the Shape id
		/// Could have duplicates for user-placed class like action buttons
		/// </summary>
		/// 
		public int ShapeID { get; set; }        
        public string Name { get; set; }        

        /// <summary>
        /// Gets or Sets the shape name
        /// </summary>
        /// 
        [Obsolete("This property is obsolete. Use Name property instead.")]
        public string ShapeName { get; set; }


		/// <summary>
		/// Gets or Sets the depth of the shape in the scene
		/// </summary>
		/// 
		public int Depth { get; set; }

		/// <summary>
		/// Gets or Sets the custom settings for a shape
		/// </summary>
		/// 
		public PShapeCustomSettings CustomSettings { get; set; }

		/// <summary>
		/// Gets or Sets the Format of the audio or video file
		/// </summary>
		/// 
		public PMediaFormat MediaFormat { get; set; }

		/// <summary>
		/// Gets or Sets the Gif animation properties
		/// </summary>
		/// 
		public PGifAnimation GifAnimation { get; set; }

		/// <summary>
		/// The shape rotation
		/// </summary>
		/// 
		public float Rotation { get; set; }

		/// <summary>
		/// The center of the shape
		/// </summary>
		/// 
		public PVector2D Center { get; set; }
		
		/// <summary>
		/// The id of the parent shape
		/// </summary>
		/// 
		public int ParrentShapeID { get; set; }

		/// <summary>
		/// Gets or Sets the Animations
		/// </summary>
		/// 
		public List<PShapeAnimation> AnimationEffects { get { return _animationEffects ??= new List<PShapeAnimation>(); } set { _animationEffects = value; } }

		/// <summary>
		/// Shape's behaviours
		/// </summary>
		/// 
		public IEnumerable<PShapeBehaviour> Behaviours { get; set; }

		/// <summary>
		/// Leaves Position, TextBody, ToolBox and the other references null, so readers must check
		/// them before use.
		/// </summary>
		public PShape()
		{

		}


		/// <summary>
		/// Position and OriginalPosition get separate instances, so moving the shape later leaves
		/// the original coordinates untouched.
		/// </summary>
		public PShape(int shapeID, float x, float y, float width, float height, PShapeType type)
		{
			Position = new PVector2D(x, y);
			OriginalPosition = new PVector2D(x, y);

			Width = width;
			Height = height;
			ShapeID = shapeID;
			Type = type;
		}

		/// <summary>
		/// Gets all animations for this shape
		/// </summary>
		/// <returns>List with animations</returns>
		/// 
		public List<PShapeAnimation> GetAllAnimations()
		{
			// Returns a new list: the shape's own effects first, then each paragraph's effects in
			// paragraph order. Changing the result does not touch the shape.
			List<PShapeAnimation> animationEffects = new List<PShapeAnimation>();

			animationEffects.AddRange(AnimationEffects);

			// A missing text body, paragraph list or paragraph effect list is skipped rather than
			// treated as an error.
			if (TextBody != null && TextBody.ImageParagraphs != null) 
			{
				foreach (var textParagraph in TextBody.ImageParagraphs)
				{
					if(textParagraph.AnimationEffects != null)
						animationEffects.AddRange(textParagraph.AnimationEffects);
				}
			}

			return animationEffects;
		
		}
	}

	/// <summary>
	/// Shape behaviour describes a necessity of addading defined custom behaviour to this shape
	/// </summary>
	/// 
	[AttributeUsage(AttributeTargets.Property)]
	public class InputFormBehaviourAttribute : Attribute
	{
		public InputFormBehaviourAttribute() { }
	}

	/// <summary>
	/// Behaviour oject for a shape
	/// </summary>
	/// 
	public class PShapeBehaviour
	{
		public PShapeBehaviour()
		{
			// Properties starts empty rather than null, so keys can be added straight away.
			Properties = new Dictionary<string, string>();
		}

		/// <summary>
		/// Key uniquely distinguishing behaviour. 
		/// </summary>
		/// 
		public string Key { get; set; }

		/// <summary>
		/// Dynamicly used structure to hold any type of properties
		/// </summary>
		/// 
		public IDictionary<string, string> Properties { get; set; }

		/// <summary>
		/// Default value that repesents this behaviour
		/// </summary>
		/// 
		public string Value { get; set; }

		/// <summary>
		/// Type of the behavior
		/// </summary>
		/// 
		public BehaviourType Type { get; set; }
	}

	public class PShapeCustomSettings
    {
		public PShapeCustomSettings()
        {
			AnimationDone = false;
		}

		/// <summary>
		/// Gets or sets the custom settings indication value
		/// </summary>
		/// 
		public bool Enabled { get; set; }

		/// <summary>
		/// Gets or sets the local position of a shape
		/// </summary>
		/// 
		public PVector3D LocalPosition { get; set; }

		/// <summary>
		/// Gets or sets the local scale of a shape
		/// </summary>
		/// 
		public PVector3D LocalScale { get; set; }
        
		/// <summary>
		/// Gets or sets the Original Local scale of a shape
		/// </summary>
		/// 
		public PVector3D OriginalLocalScale { get; set; }
		
		/// <summary>
		/// Gets or sets the Background Local scale of a shape
		/// </summary>
		/// 
		public PVector3D BackgroundLocalScale { get; set; }
		
		/// <summary>
		/// Gets or sets the Background Local position of a shape
		/// </summary>
		/// 
		public PVector3D BackgroundLocalPosition { get; set; }
        
		/// <summary>
		/// Gets or sets the local rotation of a shape
		/// </summary>
		/// 
		public PVector3D Rotation { get; set; }

		/// <summary>
		/// Tracks whether the animation for this shape has been done
		/// </summary>
		public bool AnimationDone;
	}

	/// <summary>
	/// Holds the shapes of one slide.
	/// </summary>
	public class PShapeTree
	{
        int numberOfEffects;

        /// <summary>
        /// Gets or Sets the shape list
        /// </summary>
        /// 
        public List<PShape> Shapes { get; set; }
        /// <summary>
        /// A stored count that is not computed from Shapes. It starts at 0 and changes only when
        /// assigned.
        /// </summary>
        public int NumberOfEffects { get => numberOfEffects; set => numberOfEffects = value; }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// 
        public PShapeTree()
		{
			// Shapes starts empty, so a new tree can be iterated without a null check.
			Shapes = new List<PShape>();
            NumberOfEffects = 0;
		}
	}
}
