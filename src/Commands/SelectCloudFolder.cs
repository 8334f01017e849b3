/*
 * Resolves a folder and writes it to the pipeline, using one of two parameter sets. With FullPath,
 * a path is looked up on a connection, and the result is written only if the bucket or folder
 * exists. With SubFolder, the path is matched against the subfolders of a piped folder, or ".."
 * selects the parent, which is refused at bucket, container and root level. Failures are reported
 * with WriteError rather than thrown, so the pipeline goes on to the next record.
 */
using System;
using System.Management.Automation;
using TorbeRo.Client.IO;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object;
using TorbeRo.Explorer.PSSnapIn.Object.Connection;
using TorbeRo.Explorer.PSSnapIn.Properties;
using TorbeRo.Base.Api;
using CloudFolder = TorbeRo.Explorer.PSSnapIn.Object.CloudFolder;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
    [Cmdlet(VerbsCommon.Select, "CloudFolder")]
    public class SelectCloudFolder : BaseCmdlet
    {
        private BaseCloudConnection con;
        private CloudFolder folder;
        private string path;

        /// <summary>
        /// ProcessRecord. Required override.
        /// </summary>
        protected override void ProcessRecord()
        {
            // Only the FullPath set binds Connection, so this check applies only there. A
            // backslash in an S3 path is rejected as InvalidArgument before any lookup.
            if (Connection is CloudS3Connection && path.Contains("\\"))
            {
                var errSeparators = Resources.messageS3PathCannotContainSlash;
                WriteError(new ErrorRecord(new Exception(errSeparators), errSeparators, ErrorCategory.InvalidArgument,
                                           Path));
                return;
            }

            switch (ParameterSetName)
            {
                case "FullPath":
                    {
                        // The looked-up folder's client type decides the check: a bucket is tested
                        // through its Bucket, anything else through the folder itself.
                        var f = con.GetFolder(path, true);
                        if (f.Folder is BucketFolder)
                        {
                            var container = (BucketFolder)f.Folder;

                            if (container.Bucket.Exists())
                            {
                                WriteObject(f);
                                break;
                            }

                            // A missing bucket falls through to the break after this block, so
                            // nothing is written to the output.
                            var message = string.Format(Resources.messageBucketNotExists, container.Bucket.Name());
                            WriteError(new ErrorRecord(new Exception(message), message,
                                   ErrorCategory.ObjectNotFound, Path));
                        }
                        else
                        {
                            if (!f.Folder.Exists())
                            {
                                var errorMessage = Resources.messageFolderNotExists;
                                WriteError(new ErrorRecord(new Exception(errorMessage), errorMessage,
                                   ErrorCategory.ObjectNotFound, Path));
                                return;
                            }

                            WriteObject(f);
                        }
                    }
                    break;
                case "SubFolder":
                    {
                        // ".." is compared case-insensitively. It selects the parent unless the
                        // folder is a bucket, container or root folder, which produce an error
                        // instead.
                        if (string.Compare(path, "..", true) == 0)
                        {
                            if (folder.Folder.Type() == ObjectType.Bucket ||
                                folder.Folder.Type() == ObjectType.Container ||
                                folder.Folder.Type() == ObjectType.RootFolder)
                            {
                                var msg = Resources.msgCannotSelectParent;
                                WriteError(new ErrorRecord(new Exception(msg), msg, ErrorCategory.ObjectNotFound, Path));
                                return;
                            }

                            WriteObject(new CloudFolder(folder.Folder.GetParent()));

                            break;
                        }

                        // Any other path is used as a pattern for subfolders. Every match is
                        // wrapped and the array is enumerated onto the pipeline, so zero matches
                        // write nothing and report no error.
                        var subFolders = folder.Folder.GetSubFolders(path);
                        var result = new CloudFolder[subFolders.Length];

                        for (var i = 0; i < subFolders.Length; i++)
                        {
                            result[i] = new CloudFolder(subFolders[i]);
                        }

                        WriteObject(result, true);
                    }
                    break;
            }
        }

        #region Parameters

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Connection",
                   ParameterSetName = "FullPath", Mandatory = true, ValueFromPipeline = true), ValidateNotNullOrEmpty]
        public BaseCloudConnection Connection
        {
            set { con = value; }
            get { return con; }
        }

        /// <summary>
        /// Path belongs to no parameter set, so it is mandatory in both.
        /// </summary>
        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Path", Mandatory = true, Position = 0)]
        public string Path
        {
            set { path = value; }
            get { return path; }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Folder",
                   ParameterSetName = "SubFolder", Mandatory = true, ValueFromPipeline = true), ValidateNotNullOrEmpty]
        public CloudFolder Folder
        {
            set { folder = value; }
            get { return folder; }
        }
        #endregion
    }
}
