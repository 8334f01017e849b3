/*
 * Wraps a client folder item and presents its name, date, size, storage class and type as strings
 * suited to PowerShell output. Empty strings stand for values that don't apply: an unset date, the
 * size of a non-file, or the storage class of a non-S3 item.
 */
using System;
using System.Management.Automation;
using System.Security.Principal;
using TorbeRo.Client.IO;
using TorbeRo.Client.Security;
using TorbeRo.Explorer.PSSnapIn.Object.ACL;
using TorbeRo.Explorer.PSSnapIn.Properties;

namespace TorbeRo.Explorer.PSSnapIn.Object
{
    public class CloudItem
    {
        private readonly ICloudClientFolderItem item;

        internal ICloudClientFolderItem Item { get { return item; } }

        /// <summary>
        /// Ctor
        /// </summary>
        internal CloudItem(ICloudClientFolderItem item)
        {
            this.item = item;
        }

        public string DisplayName
        {
            get { return item.Name(); }
        }

        public string ModifyDate
        {
            get
            {
                var modifyDate = item.LastModified();
                // DateTime.MinValue marks an item without a date and shows as empty. Other dates
                // use ToString in the current culture.
                return modifyDate.Equals(DateTime.MinValue) ? String.Empty : modifyDate.ToString();
            }
        }

        public virtual string Size
        {
            get
            {
                // Only files have a size; folders and buckets show an empty string. The property
                // is virtual, so a subclass may report it differently.
                var file = item as ICloudClientFile;

                if (file != null)
                {
                    return file.Size().FormatFileSize(1, 2);
                }

                return String.Empty;
            }
        }

        public string StorageClass
        {
            get { return GetStorageClass(item); }
        }

        private static string GetStorageClass(ICloudClientFolderItem item)
        {
            // Items that aren't S3 files, and any enum value outside the five handled, give an
            // empty string. The display names come from resources.
            var s3item = item as ICloudClientFileS3;
            if (s3item != null)
            {
                switch (s3item.GetStorageClass())
                {
                    case TorbeRo.S3Client.S3.StorageClass.Standard:
                        return Resources.strStandard;
                    case TorbeRo.S3Client.S3.StorageClass.ReducedRedundancy:
                        return Resources.strRRS;
                    case TorbeRo.S3Client.S3.StorageClass.Glacier:
                        return Resources.strStorageClassGlacier;
                    case TorbeRo.S3Client.S3.StorageClass.Infrequent:
                        return Resources.strStorageClassStandardIA;
                    case TorbeRo.S3Client.S3.StorageClass.OneZone:
                        return Resources.strStorageClassOneZoneIA;

                    default:
                        return string.Empty;
                }
            }
            return string.Empty;
        }

        public string Type
        {
            get { return item.Type().ToString(); }
        }
    }
}
