/*
 * Synchronizes one cloud folder with another as a PowerShell cmdlet and blocks until the work
 * ends. ProcessRecord packs the switch parameters, the headers from GetHeaders and the file filter
 * from GetFilter into a SyncSettings object. It wraps both folders and those settings in a sync
 * CommandAdapter and hands it to StartOperation. StartOperation queues the commands with the
 * engine, subscribes to the resulting CommandQueue's events, then polls every 100 ms, writing
 * progress and reporting collected errors as warnings. The queue event handlers talk to that
 * polling loop only through waitForComplete, syncInProgress, CurrentObject and the lock-guarded
 * exception list.
 */
using System;
using System.Management.Automation;
using System.Threading;
using TorbeRo.Base;
using TorbeRo.Base.HttpUtil;
using TorbeRo.Client;
using TorbeRo.Client.Command;
using TorbeRo.Client.Compare;
using TorbeRo.Client.IO;
using TorbeRo.Client.Options;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object;
using TorbeRo.Explorer.PSSnapIn.Properties;
using TorbeRo.S3Client.S3;
using CloudFolder = TorbeRo.Explorer.PSSnapIn.Object.CloudFolder;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
    [Cmdlet(VerbsCommon.Copy, "CloudSyncFolders")]
    public class CopyCloudSyncFolders : BaseCmdlet
    {
        /// <summary>
        /// Holds the full path of the source item of the last finished non-sync command, shown in
        /// the progress text once copying has started.
        /// </summary>
        protected string CurrentObject;
        private CloudFolder destination;
        /// <summary>
        /// True while the queue is still in the analysis phase; it selects which of the two
        /// progress messages WriteProgress shows.
        /// </summary>
        private bool syncInProgress = true;
        /// <summary>
        /// Loop condition for the polling in StartOperation, cleared by the completion, cancel and
        /// progress handlers.
        /// </summary>
        private bool waitForComplete = true;
        /// <summary>
        /// Starts as an empty queue so the count properties can be read before StartOperation,
        /// which replaces it with the queue returned by the adapter.
        /// </summary>
        private CommandQueue queue = new CommandQueue();
        /// <summary>
        /// Guards m_exceptions, because queue event handlers append to it while the cmdlet thread
        /// drains it.
        /// </summary>
        private readonly object syncObject = new object();

        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, ValueFromPipeline = true,
            HelpMessageResourceId = "Folder", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages")]
        public CloudFolder Folder { get; set; }

        [Parameter(Position = 0, Mandatory = true, HelpMessageResourceId = "Destination",
            HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages")]
        public CloudFolder Destination
        {
            get { return destination; }
            set { destination = value; }
        }


        [Parameter(HelpMessageResourceId = "Bidirectional",
            HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages")]
        public SwitchParameter Bidirectional { get; set; }

        [Parameter(HelpMessageResourceId = "DeleteOnTarget",
            HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages")]
        public SwitchParameter DeleteOnTarget { get; set; }

        [Parameter(HelpMessageResourceId = "IncludeSubfolders",
            HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages")]
        public SwitchParameter IncludeSubfolders { get; set; }

        [Parameter(HelpMessageResourceId = "CompareByContent",
            HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages")]
        public SwitchParameter CompareByContent { get; set; }

        [Parameter(HelpMessageResourceId = "MissingOnly",
            HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages")]
        public SwitchParameter MissingOnly { get; set; }

        /// <summary>
        /// GetHeaders turns the chosen value into a storage-class header; leaving it null sets no
        /// storage class.
        /// </summary>
        [ValidateSet("rrs", "standard", "standard_ia")]
        [Parameter(HelpMessageResourceId = "StorageClass", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", Mandatory = false)]
        public string StorageClass { get; set; }

        [Alias("sse")]
        [Parameter(HelpMessageResourceId = "UseSSE", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", Mandatory = false)]
        public SwitchParameter UseServerSideEncryption { get; set; }

        /// <summary>
        /// Takes semicolon-separated masks and cannot be combined with ExcludeFiles, as GetFilter
        /// enforces.
        /// </summary>
        [Parameter(HelpMessageResourceId = "IncludeFiles", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", Mandatory = false)]
        public string IncludeFiles { get; set; }

        [Parameter(HelpMessageResourceId = "ExcludeFiles", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", Mandatory = false)]
        public string ExcludeFiles { get; set; }

        [Parameter(HelpMessageResourceId = "ExcludeFolders", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", Mandatory = false)]
        public string ExcludeFolders { get; set; }

        /// <summary>
        /// Counts queue items that reached a final state (success, warning, error or canceled) and
        /// serves as the total in the copy progress text.
        /// </summary>
        protected int TotalObjects
        {
            get { return queue.SuccessCount + queue.WarningCount + queue.ErrorCount + queue.CanceledCount; }
        }

        protected int SuccessCount
        {
            get { return queue.SuccessCount; }
        }

        protected int WarningCount
        {
            get { return queue.WarningCount; }
        }

        protected int Progress
        {
            get { return queue.Progress; }
        }

        private readonly System.Collections.Generic.List<Exception> m_exceptions = new System.Collections.Generic.List<Exception>();

        protected override void ProcessRecord()
        {
            // Content comparison is refused before any work starts unless the configuration
            // reports a Pro edition.
            if (!Config.IsPro())
            {
                if (((SwitchParameter) CompareByContent).ToBool())
                {
                    throw new Exception(Resources.strUseMD5OnlyInPro);
                }
            }

            // Folder is the left side and Destination the right side; Bidirectional selects Bidi
            // instead of Sync, and MissingOnly maps to QuickSync.
            var settings = new SyncSettings
                                {
                                    Direction = Bidirectional.ToBool() ? CompareDirection.Bidi : CompareDirection.Sync,
                                    FolderLeft = Folder.Folder,
                                    FolderRight = destination.Folder,
                                    UseMD5 = CompareByContent.ToBool(),
                                    IncludeSubfolders = IncludeSubfolders.ToBool(),
                                    DeleteOnTarget = DeleteOnTarget.ToBool(),
                                    QuickSync = MissingOnly.ToBool(),
                                    Headers = GetHeaders(),
                                    Filter = GetFilter()
                                };

            // The adapter receives the two folders in the same left-right order as the settings.
            var nAdapter = new CommandAdapter(CommandType.Sync, null);
            nAdapter.AddSyncFolder(Folder.Folder);
            nAdapter.AddSyncFolder(destination.Folder);
            nAdapter.AddOption(settings);

            StartOperation(nAdapter);
        }

        protected void StartOperation(CommandAdapter arg)
        {
            // Both flags are reset so a later pipeline record does not start with values left over
            // from the previous run.
            waitForComplete = true;
            syncInProgress = true;
            Engine.Instance.AddCommands(GetCommandFactory(), arg, true);
            // The handlers are attached to the queue obtained after the commands were added, and
            // the loop below ends only when one of them clears waitForComplete.
            queue = arg.UpdateQueue();

            queue.ProgressChanged += queue_ProgressChanged;
            queue.StatusChanged += queue_StatusChanged;
            queue.QueueCompleted += queue_QueueCompleted;
            queue.Cancelling += queue_Cancelling;

            // Progress and warnings are written here on the cmdlet thread, while the handlers only
            // set fields and store errors.
            while (waitForComplete)
            {
                WriteProgress();
                ThrowErrors();
                Thread.Sleep(100);
            }

            // A final pass reports errors added between the last loop iteration and completion.
            ThrowErrors();
        }

        void queue_Cancelling(object sender, EventArgs e)
        {
            waitForComplete = false;
        }

        void queue_QueueCompleted(object sender, EventArgs e)
        {
            waitForComplete = false;
        }

        /// <summary>
        /// Acts only on items that reached Error, Canceled or Completed, and records LastError even
        /// for completed items because AddError skips null. A finished Sync command keeps the
        /// analysis message; any other finished command switches to the copy message and records
        /// its source path.
        /// </summary>
        void queue_StatusChanged(object sender, QueueStatusChangedEventArgs ea)
        {
            if (ea != null && ea.Rec != null && ea.Rec.Command != null)
            {
                object status = ea.Rec.Status;
                if (Mapper.In(status, CommandQueue.QueueItemStatus.Error, CommandQueue.QueueItemStatus.Canceled, CommandQueue.QueueItemStatus.Completed))
                {
                    AddError(ea.Rec.Command.LastError);
                    if (ea.Rec.Command.CommandType == CommandType.Sync)
                    {
                        syncInProgress = true;
                    }
                    else
                    {
                        syncInProgress = false;

                        if (ea.Rec.Command.SourceItem != null)
                        {
                            CurrentObject = ea.Rec.Command.SourceItem.FullPath;
                        }
                    }
                }
            }
        }

        private void queue_ProgressChanged(object sender, QueueProgressChangedEventArgs ea)
        {
            // Also ends the wait when nothing remains and no error has been counted; if errors
            // were counted, the loop waits for the completion or cancel event instead.
            if (queue.ErrorCount == 0 && queue.RemainCount == 0)
            {
                waitForComplete = false;
            }
        }

        /// <summary>
        /// Commands are built by the destination folder's factory.
        /// </summary>
        protected override CommandFactory GetCommandFactory()
        {
            return Destination.GetCommandFactory();
        }

        protected void WriteProgress()
        {
            // For example, 3 successes among 10 finished items fills the copy message with 3, 10
            // and CurrentObject. The activity id is always 0, so every call updates the same
            // progress bar.
            WriteProgress(new ProgressRecord(0, syncInProgress ? Resources.strAnalyseSyncFolders : string.Format(Resources.OperationCopyInProgress, SuccessCount, TotalObjects, CurrentObject), string.Format(Resources.percentDone, Progress)));
        }

        private void AddError(Exception exc)
        {
            if (exc == null) return;
            lock (syncObject)
            {
                m_exceptions.Add(exc);
            }
        }

        /// <summary>
        /// Errors are reported as non-terminating warnings rather than thrown. The list is walked
        /// from the end so RemoveAt does not shift unvisited entries, which means the newest error
        /// is written first.
        /// </summary>
        private void ThrowErrors()
        {
            if (m_exceptions.Count == 0) return;
            lock (syncObject)
            {
                for (int i = (m_exceptions.Count - 1); i >= 0; i--)
                {
                    WriteWarning(m_exceptions[i].Message);
                    m_exceptions.RemoveAt(i);
                }
            }
        }

        protected HttpFileHeaders GetHeaders()
        {
            // Returns null when neither option is given, leaving the sync headers unset.
            if (StorageClass == null && !UseServerSideEncryption) {
                return null;
            }

            var headers = new HttpFileHeaders();

            if (StorageClass != null)
            {
                var storageClass = CopyCloudItem.StringToStorageClass(StorageClass);
                var name = HttpFileHeader.Key.StorageClass;
                headers.Add(name, new HttpFileHeader(name, storageClass.ToString(), false));
            }

            if (UseServerSideEncryption)
            {
                // Server-side encryption is added only for S3 destinations; for any other
                // destination a warning is written, and the collection comes back empty if no
                // storage class was given either.
                if (Destination.Folder.ConnectionSettings is S3Settings)
                {
                    headers[HttpFileHeader.Key.ServerSideEncryption] = new HttpFileHeader(HttpFileHeader.Key.ServerSideEncryption, HttpFileHeader.AwsEncryptionDefault, false);
                } else
                {
                    WriteWarning("Destination cloud storage doesn't support Server Side Encryption");
                }
            }

            return headers;
        }

        protected SyncFilter GetFilter()
        {
            var filter = new SyncFilter();

            // Include and exclude masks are mutually exclusive, and giving both throws before any
            // filter is built. For example, IncludeFiles "*.jpg;;*.png" yields the masks *.jpg and
            // *.png, because empty entries are dropped.
            if (!String.IsNullOrEmpty(IncludeFiles) && !String.IsNullOrEmpty(ExcludeFiles))
            {
                throw new Exception(Resources.strOnlyOneFilter);
            }

            if (!String.IsNullOrEmpty(IncludeFiles))
            {
                filter.FilterType = FilterTypes.Include;
                filter.Filters.AddRange(IncludeFiles.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries));
            }

            if (!String.IsNullOrEmpty(ExcludeFiles))
            {
                filter.FilterType = FilterTypes.Exclude;
                filter.Filters.AddRange(ExcludeFiles.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            }

            if (!String.IsNullOrEmpty(ExcludeFolders))
            {
                // Folder exclusions combine with either file filter type, or with no file filter
                // at all.
                filter.ExcludeFolderList.AddRange(ExcludeFolders.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            }

            return filter;
        }
    }
}
