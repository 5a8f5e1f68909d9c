/*
 * A file model whose size depends on the preferred quality and whose totals include its asset
 * bundles. Size is the size of the conversion that matches PreferredQuality. When bundles exist,
 * the total and downloaded sizes add the bundles to the file's own figures, so the base class's
 * progress covers both.
 */
using DependecyInjectionFramework.Utils;
using Newtonsoft.Json;
using CalraTo.FileManagement.CalraToFiles.Dto;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalraTo.FileManagement.CalraToFiles.Models
{
    public class CalraToFileModel : BaseFileModel
    {
        public override long Size
        {
            set => base.Size = value;
            // The setter stores into base, but the getter ignores that value. It returns 0 when no
            // conversion matches, and Conversions must not be null, since FirstOrDefault throws on
            // a null source.
            get => Conversions.FirstOrDefault(x => x.Quality == PreferredQuality)?.Size ?? 0;
        }
        protected override long m_TotalSize
        {
            // Example: Size 100 with bundles of 30 and 20 gives a total of 150.
            get => Has3DAsset ? Size + TotalAssetBundleSize : Size;
        }
        public long TotalAssetBundleSize
        {
            get
            {
                if (!Has3DAsset)
                    return 0;

                long assetSize = 0;
                this.AssetBundles.Value.ForEach(x => assetSize += x.Size);
                return assetSize;
            }
        }
        public override long DownloadedSize
        {
            get
            {
                if (!Has3DAsset)
                    return FileDownloadedSize;

                long assetSize = 0;
                // Adds the file's own downloaded bytes to each bundle's observable downloaded
                // size.
                this.AssetBundles.Value.ForEach(x => assetSize += x.DownloadedSize.Value);
                return FileDownloadedSize + assetSize;
            }
            set
            {
                // Sets only the file's own part; bundle progress comes from each bundle's
                // DownloadedSize.
                FileDownloadedSize = value;
            }
        }
        public CalraToFileType XrFileType { get; set; }
        public int Version { get; set; }
        public string Extension { get; set; }
        public List<ConversionInfoDto> Conversions { get; set; }
        public bool Has3DAsset
        {
            get
            {
                // A null list and an empty list both count as having no 3D asset, so the sums
                // above return the file's figures alone.
                return this.AssetBundles.Value != null && this.AssetBundles.Value.Count > 0;
            }
        }
        public ObservableProperty<List<AssetBundleInfoModel>> AssetBundles { get; set; } = new ObservableProperty<List<AssetBundleInfoModel>>();
        public DateTimeOffset? LastModified { get; set; }
        public FileQualities PreferredQuality { get; set; }
    }
}
