/*
 * Holds the delegate type used to report a finished page load with its status code and URL.
 */
namespace CalraTo.Utils.WebView
{
	public abstract class Delegates
	{
		#region Events

		public delegate void LoadingWebPageCompletedDel(int statusCode, string url);

		#endregion
	}
}
