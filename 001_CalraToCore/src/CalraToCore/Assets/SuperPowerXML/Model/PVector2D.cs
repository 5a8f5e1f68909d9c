namespace SuperPowerXML.Model
{
	/// <summary>
	/// Vector for a 2 D object
	/// </summary>
	public class PVector2D
	{
		/// <summary>
		/// A class rather than a struct, so an instance shared between two properties changes for
		/// both when edited.
		/// </summary>
		private float x;
		private float y;

		/// <summary>
		/// Gets and Sets the Y coordinate
		/// </summary>
		/// 
		public float Y { get => y; set => y = value; }

		/// <summary>
		/// Gets or Sets the X coordinate
		/// </summary>
		/// 
		public float X { get => x; set => x = value; }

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
