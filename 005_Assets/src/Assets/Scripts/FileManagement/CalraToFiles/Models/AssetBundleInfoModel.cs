/*
 * Describes one asset bundle of a file: ids, versions, store path, URL and size, as read through
 * Json.NET. The download check, the observable downloaded size and the sync flag are excluded from
 * JSON.
 */
using DependecyInjectionFramework.Utils;
using Newtonsoft.Json;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using System;

namespace CalraTo.FileManagement.CalraToFiles.Models
{
    public class AssetBundleInfoModel : ISyncRequestable
    {
        [JsonIgnore]
        public Func<bool> IsLatestVersionDownloaded { get; set; }

        public int IdContentMetadata { get; set; }
        public int ContentVersion { get; set; }
        public string StorePath { get; set; }
        public string AssetUrl { get; set; }
        public int LatestVersion { get; set; }
        public long Size { get; set; }

        [JsonIgnore]
        public ObservableProperty<long> DownloadedSize { get; set; } = new ObservableProperty<long>();

        [JsonIgnore]
        public bool IsRequestingSynchronization
        {
            get
            {
                // True only when the callback is set and returns false; a missing callback gives
                // null, which is not equal to false, so no sync is requested.
                return this.IsLatestVersionDownloaded?.Invoke() == false;
            }
        }
    }
}
