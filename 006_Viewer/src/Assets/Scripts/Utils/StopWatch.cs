using System;

namespace CalraTo.Utils
{
	/// <summary>
	/// Cronómetro.
	/// </summary>
	public class StopWatch
	{
		/// <summary>
		/// Before Start is called this is DateTime.MinValue.
		/// </summary>
		DateTime m_StartTime { get; set; }

		/// <summary>
		/// Inicia la medición.
		/// </summary>
		public void Start()
		{
			m_StartTime = DateTime.Now;
		}

		/// <summary>
		/// Para la medición.
		/// </summary>
		public float Stop()
		{
			return (float)((DateTime.Now - m_StartTime).TotalMilliseconds / 1000d);
		}
	}
}
