using System.Collections.Generic;

namespace SuperPowerXML.Model
{
	public class PTextBody
	{
		private List<PImageParagraph> imageParagraphs;

		/// <summary>
		/// Gets or Sets the list of paragraphs
		/// </summary>
		/// 
		public List<PImageParagraph> ImageParagraphs { get => imageParagraphs; set => imageParagraphs = value; }

		public PTextBody()
        {
			// Starts as an empty list, although the setter still accepts null.
			ImageParagraphs = new List<PImageParagraph>();
		}
	}
}
