/*
 * Inspector trigger: ticking m_Use sends the presentation to m_SlideID once.
 */
using CalraTo.Utils;
using CalraTo.Viewer.Presentation.Behaviours;
using UnityEngine;

namespace CalraTo.Temp
{
	public class EU_GoToSlide : MonoBehaviour
	{
		[SerializeField]
		bool m_Use;
		[SerializeField]
		int m_SlideID;

		void Update()
		{
			if (m_Use)
			{
				// The flag is cleared before the call, so each tick fires a single request.
				m_Use = false;
				Singleton<PresentationControlsBehaviour>.Instance.GoToSlideAsync(m_SlideID);
			}
		}
	}

}
