/*
 * Supplies the list of remote shared files. When the HTTP service reports online, the list is
 * fetched from the API; otherwise the copy stored in the local database for the active user's
 * login data is read. The last list obtained is kept in a field, so GetRemoteFiles returns it
 * without another fetch. InitializeDependencies must run before either async method, because both
 * use the injected services.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DependencyInjectionFramework;
using CalraTo.Api;
using CalraTo.Data;
using CalraTo.Http;
using CalraTo.ShareFilesManagement.Models;
using CalraTo.UserManagement;

namespace CalraTo.ShareFilesManagement
{
	public class RemoteFilesController : BaseInjectingObject, IRemoteFilesController
	{
		/// <summary>
		/// Last list stored by GetRemoteFilesAsync. It stays null until that method first runs, and
		/// it is overwritten with null whenever the online download returns null.
		/// </summary>
		private List<RemoteFile> m_RemoteFiles;
		private ShareFilesConnector m_ShareFilesConnector = new ShareFilesConnector();

		private IHttpService m_HttpService;
		private IApiManager m_ApiManager;
		private CalraToDbContext m_DbContext;
		private IUserManager m_UserManager;

		public override void InitializeDependencies()
		{
			InjectDependencies<IHttpService, IApiManager, CalraToDbContext, IUserManager>();
			m_HttpService = Dependencies<IHttpService>();
			m_ApiManager = Dependencies<IApiManager>();
			m_DbContext = Dependencies<CalraToDbContext>();
			m_UserManager = Dependencies<IUserManager>();
		}

		public async Task<List<RemoteFile>> GetRemoteFilesAsync()
		{
			if(m_HttpService.IsOnline)
			{
				// DownloadRemoteFilesAsync checks online state again and also needs an active
				// user. Online with no user, this line stores null.
				m_RemoteFiles = await DownloadRemoteFilesAsync();
			}
			else if (m_UserManager.ActiveUser != null)
			{
				// When offline with no active user, neither branch runs and the previously stored
				// list is returned unchanged.
				m_RemoteFiles = await m_DbContext.GetRemoteFilesAsync(m_UserManager.ActiveUser.LoginDataId);
			}
			return m_RemoteFiles;
		}

		public async Task<List<RemoteFile>> DownloadRemoteFilesAsync()
		{
			// Both conditions are required; failing either gives null rather than an empty list.
			if (m_HttpService.IsOnline && m_UserManager.ActiveUser != null) 
			{
				return await m_ApiManager.GetRemoteFilesListAsync();
			}
			return null;
		}

		public ShareFilesConnector GetShareFilesConnector()
		{
			return m_ShareFilesConnector;
		}

		public List<RemoteFile> GetRemoteFiles()
		{
			return m_RemoteFiles;
		}
	}
}
