/*
 * Starts a copy of the items selected from a source folder into a destination folder.
 * ProcessRecord gathers the items, the command type, both folders and an options object into one
 * CloudOperation and hands it to StartOperation from the base class. GetParameters builds the
 * options from the user's headers and from arguments chosen by destination type: file options for
 * a local folder, S3 arguments otherwise. The command type, options object and progress text are
 * virtual, so a derived cmdlet can reuse the same flow for another operation. SseValidationHelper
 * checks and copies customer-supplied keys before they go into the S3 arguments.
 */
using System;
using System.Management.Automation;

using TorbeRo.Client.Command;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object;
using TorbeRo.S3Client.S3;
using TorbeRo.Base.HttpUtil;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
    [Cmdlet(VerbsCommon.Copy, "CloudItem")]
    public class CopyCloudItem : BaseFolderOperationCmdlet
    {
        /// <summary>
        /// ProcessRecord. Required override.
        /// </summary>
        protected override void ProcessRecord()
        {
            // The source folder comes from the inherited Folder parameter and the items from the
            // base class's GetItems. The destination folder is passed separately, so the operation
            // receives both ends.
            StartOperation(new CloudOperation(GetItems(), GetComandType(), Folder.Folder, destination.Folder,
                                              GetParameters()));
        }

        /// <summary>
        /// Gets the comand type.
        /// </summary>
        /// <returns></returns>
        protected virtual CommandType GetComandType()
        {
            return CommandType.Copy;
        }

        protected virtual object GetParameters()
        {
            var parameters = new CopyMoveOptions();
            parameters.SetHeaders(GetHeaders());
            parameters.SetSpecificParameters(GetSpecificParameters());

            return parameters;
        }

        /// <summary>
        /// Gets the specific parameters based on the destionation type.
        /// </summary>
        /// <returns></returns>
        protected virtual SpecificArguments GetSpecificParameters()
        {
            SpecificArguments result = null;
            // The destination's folder type picks the argument set. A LocalFolder gets plain file
            // options. Everything else is treated as S3, with encryption, storage class and
            // customer keys.
            if (destination.Folder is LocalFolder)
            {
                result = new FilesOptions();
            }
            else
            {
                // S3
                var parameters = new S3SpecificArguments();

                if (UseServerSideEncryption)
                {
                    // Server-side encryption is set only when the destination connection is
                    // S3Settings. For any other connection a warning is written and the copy goes
                    // on without SSE arguments rather than failing.
                    if (destination.Folder.Connection() is Client.Options.S3Settings)
                    {
                        parameters.SetSseParameters(new SseArguments());
                        parameters.GetSseParameters().SetServerSideEncryption(UseServerSideEncryption ? ServerSideEncryption.AES256 : ServerSideEncryption.NonEncrypted);
                    }
                    else
                    {
                        WriteWarning("Destination cloud storage doesn't support Server Side Encryption");
                    }
                }
                // Storage class is optional; when it is omitted the S3 arguments keep their own
                // default.
                if (StorageClass != null)
                {
                    parameters.StorageClass = StringToStorageClass(StorageClass);
                }

                // Both customer keys are checked here, so a key of the wrong length throws before
                // any operation starts. A missing key gives null.
                parameters.DestinationSseCustomerKey = SseValidationHelper.ValidateSseKeyParameter(DestinationSseCustomerKey);
                parameters.SourceSseCustomerKey = SseValidationHelper.ValidateSseKeyParameter(SourceSseCustomerKey);

                result = parameters;
            }

            return result;
        }

        /// <summary>
        /// Maps a storage-class name to the enum, ignoring case and culture: "RRS" gives
        /// ReducedRedundancy and "Standard_IA" gives Infrequent. Any other text throws. It accepts
        /// five names, while the cmdlet's ValidateSet admits only rrs, standard and standard_ia.
        /// </summary>
        public static TorbeRo.S3Client.S3.StorageClass StringToStorageClass(string storageClass)
        {
            TorbeRo.S3Client.S3.StorageClass result;
            if (string.Equals(storageClass, "rrs", StringComparison.InvariantCultureIgnoreCase))
            {
                result = TorbeRo.S3Client.S3.StorageClass.ReducedRedundancy;
            }
            else if (string.Equals(storageClass, "glacier", StringComparison.InvariantCultureIgnoreCase))
            {
                result = TorbeRo.S3Client.S3.StorageClass.Glacier;
            }
            else if (string.Equals(storageClass, "standard_ia", StringComparison.InvariantCultureIgnoreCase))
            {
                result = TorbeRo.S3Client.S3.StorageClass.Infrequent;
            }
            else if (string.Equals(storageClass, "onezone_ia", StringComparison.InvariantCultureIgnoreCase))
            {
                result = TorbeRo.S3Client.S3.StorageClass.OneZone;
            }
            else if (string.Equals(storageClass, "standard", StringComparison.InvariantCultureIgnoreCase))
            {
                result = TorbeRo.S3Client.S3.StorageClass.Standard;
            }
            else
            {
                throw new Exception("Unexpected storage class: " + storageClass);
            }

            return result;
        }


        /// <summary>
        /// Converts the Headers parameter to HttpFileHeaders and returns null when none were given.
        /// When several headers share a name only the first is kept: Content-Type a followed by
        /// Content-Type b yields just a.
        /// </summary>
        protected HttpFileHeaders GetHeaders()
        {
            if (Headers == null) return null;

            var result = new HttpFileHeaders();
            if (Headers != null)
                foreach (var h in Headers)
                    if (!result.ContainsKey(h.Name))
                        result.Add(h.Name, h.Header);
            return result;
        }

        /// <summary>
        /// Gets the progress message.
        /// </summary>
        /// <returns></returns>
        protected override string GetProgressMessage()
        {
            return Properties.Resources.OperationCopyInProgress;
        }

        /// <summary>
        /// Gets the cloud command factory.
        /// </summary>
        /// <returns></returns>
        protected override ICloudCommandFactory GetCommandFactory()
        {
            // Uses the destination folder's factory, so a folder subclass that overrides
            // GetCommandFactory changes how the copy is carried out. A plain CloudFolder gives a
            // filesystem factory.
            return Destination.GetCommandFactory();
        }

        #region Parameters

        /// <summary>
        /// Destination folder
        /// </summary>
        protected CloudFolder destination;

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Destination",
            Mandatory = true, Position = 0)]
        public CloudFolder Destination
        {
            set { destination = value; }
            get { return destination; }
        }

        /// <summary>
        /// Redeclared to make Filter mandatory at position 1; the value is kept in the base
        /// property.
        /// </summary>
        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Filter",
            Mandatory = true, Position = 1)]
        public override string Filter
        {
            set { base.Filter = value; }
            get { return base.Filter; }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Headers", Mandatory = false, Position = 2)]
        public CloudHeaders Headers
        {
            get; set;
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "StorageClass", Mandatory = false, Position = 3)]
        [ValidateSet("rrs", "standard", "standard_ia")]
        public string StorageClass { get; set; }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "UseSSE",
            Mandatory = false), Alias("sse")]
        public SwitchParameter UseServerSideEncryption
        {
            get; set;
        }

        /// <summary>
        /// Raw key bytes for the destination. They must be exactly 32 bytes, or the cmdlet throws
        /// while building S3 arguments. They are not read for a local destination.
        /// </summary>
        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "DestinationSseCustomerKey",
            Mandatory = false), Alias("DstSseKey")]
        public byte[] DestinationSseCustomerKey
        {
            get; set;
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "SourceSseCustomerKey",
            Mandatory = false), Alias("SrcSseKey")]
        public byte[] SourceSseCustomerKey
        {
            get; set;
        }

        #endregion
    }

    /// <summary>
    /// Validates a customer-supplied SSE key. Null means no key and returns null, and any length
    /// other than 32 bytes (256 bits) throws. A valid key is copied into a new array, so later
    /// changes to the caller's array don't reach the SseCustomerKey.
    /// </summary>
    internal class SseValidationHelper
    {
        public static SseCustomerKey ValidateSseKeyParameter(byte[] sseKey)
        {
            if (sseKey == null)
            {
                return null;
            }

            if (sseKey.Length != 32)
            {
                throw new Exception("The SSE customer-provided key must be a 256-bit key.");
            }

            var sseKeyCopy = new byte[sseKey.Length];
            Array.Copy(sseKey, sseKeyCopy, sseKey.Length);
            return new SseCustomerKey(sseKeyCopy);
        }
    }
}
