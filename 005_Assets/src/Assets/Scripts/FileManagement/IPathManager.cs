/*
 * Contract for the app's folder paths and for the presentation the user has selected.
 */
using System.Threading.Tasks;

namespace CalraTo.FileManagement
{
	public interface IPathManager
	{
		string RootFolderPath { get; }
		string OfflineFolderPath { get; }
		string TempPath { get; }
		string AssetBundlesPath { get; }
		string CurrentPath { get; }
		int SelectedPresentationId { get; }
		int SelectedPresentationVersion { get; }
		string SelectedPresentationName { get; }

		string GetOfflineUserPath(int loginId);
		string GetOfflineUserStoragesPath(int loginId);
		/// <summary>
		/// Stores all four values at once; the Selected* properties read them back.
		/// </summary>
		void SetCurrentPresentation(string path, string name, int id, int version);
		Task ClearTempFolderAsync();
	}
}
