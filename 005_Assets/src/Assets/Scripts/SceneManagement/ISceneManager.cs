/*
 * Contract for asynchronous scene loading, reporting the current and previous scene names.
 */
using System;
using System.Threading.Tasks;

namespace CalraTo.SceneManagement
{
	public interface ISceneManager
	{
		event EventHandler<string> OnSceneChanged;
		Task LoadSceneAsync(string sceneName);
		string GetActualScene();
		string GetPreviousScene();
	}
}
