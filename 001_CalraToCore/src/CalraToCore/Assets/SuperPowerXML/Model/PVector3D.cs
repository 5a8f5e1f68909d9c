namespace SuperPowerXML.Model
{
	/// <summary>
	/// Vector for a 3 D object
	/// </summary>
	public class PVector3D
	{
		/// <summary>
		/// A reference type: assigning it copies the reference, so two scale properties stay
		/// independent only when given separate instances.
		/// </summary>
		private float x;
		private float y;
		private float z;

		/// <summary>
		/// Gets and Sets the Z coordinate
		/// </summary>
		/// 
		public float Z { get => z; set => z = value; }

		/// <summary>
		/// Gets or Sets the Y coordinate
		/// </summary>
		/// 
		public float Y { get => y; set => y = value; }

		/// <summary>
		/// Gets and sets the X coordinate
		/// </summary>
		/// 
		public float X { get => x; set => x = value; }

		public PVector3D()
		{ 
		}

		public PVector3D(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}
	}
}
