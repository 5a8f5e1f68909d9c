/*
 * Loads Unity scenes by name and remembers the current and the previous scene name, so callers can
 * go back.
 */
using System;
using UnityEngine;
using DependencyInjectionFramework;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace CalraTo.SceneManagement
{
	public class SceneManager : BaseInjectableObject, ISceneManager
	{
		public enum Scene { HomeScreen, FileLinksScreen }

		public event EventHandler<string> OnSceneChanged;
		
		/// <summary>
		/// Starts as "LoginScreen" with no load, so the first load of another scene makes that name
		/// the previous scene.
		/// </summary>
		private string m_ActualScene = "LoginScreen";

		private string m_PreviousScene;

		public async Task LoadSceneAsync(string sceneName)
		{
			Debug.Log("<color=blue><b>TODO: </b> Dodelat scene manager.</color>");
			Debug.Log("Loading scene: " + sceneName);
			await UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);
			
			// Reloading the scene already marked current leaves both names as they were.
			if (m_ActualScene != sceneName)
			{
				m_PreviousScene = m_ActualScene;
				m_ActualScene = sceneName;
			}
		}
		
		public string GetActualScene()
		{
			return m_ActualScene;
		}
		
		public string GetPreviousScene()
		{
			// Stays null until a load changes the scene; that is logged as an error, but null is
			// still returned.
			if (m_PreviousScene == null)
			{
				Debug.LogError("Previous scene is null!");
			}

			return m_PreviousScene;
		}
	}
}
