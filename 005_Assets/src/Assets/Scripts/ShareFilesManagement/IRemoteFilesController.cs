/*
 * Injectable remote files access. It offers async fetch and download that return lists, a
 * synchronous GetRemoteFiles, and the share files connector.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DependencyInjectionFramework;
using CalraTo.ShareFilesManagement.Models;

namespace CalraTo.ShareFilesManagement
{
    public interface IRemoteFilesController: IInjectable
    {
        Task<List<RemoteFile>> GetRemoteFilesAsync();

        ShareFilesConnector GetShareFilesConnector();

        Task<List<RemoteFile>> DownloadRemoteFilesAsync();


        List<RemoteFile> GetRemoteFiles();
    }
}
