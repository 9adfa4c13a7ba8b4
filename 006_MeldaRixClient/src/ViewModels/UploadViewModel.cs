/*
 * Collects local files and a destination folder, lets the user rename a single selected file, and
 * then either uploads the files directly or sends them to an upload queue through the messenger.
 * Both commands pass the same two gates in order: HasValidFileName, then
 * CheckParentForOverwriteSupport. For connector folders, that second gate reads the server's
 * children and blocks on a file locked by someone else or on an existing name when Overwrite is
 * off. Every name sent onward goes through ComputeFileName, which applies the edited FileName only
 * while exactly one file is selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Logging;
using MeldaRix.Api.Client.Models;
using File = MeldaRix.Api.Client.Models.File;
using MeldaRix.Api.Client.Requests.Filters;
using MeldaRix.Api.Client.Transfers;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.ViewModels.Messages;
using MeldaRix.Client.Services;

namespace MeldaRix.Client.ViewModels
{
    public class UploadViewModel : SFViewModelBase
    {
        #region Member variables

        RelayCommand _uploadCommand;
        RelayCommand _addToQueueCommand;
        /// <summary>
        /// Backing value for FileName; the getter hides it unless exactly one file is selected.
        /// </summary>
        string _fileName;
        bool _preserveFileExtension;
        /// <summary>
        /// Assigned only inside the Parent setter, and there only while it is already non-null;
        /// Reset clears it.
        /// </summary>
        Folder _originalParent;
        Folder _parent;
        bool _supportsDetails;
        bool _overwrite;
        string _details;
        bool _makeUploadsUnique;
        #endregion

        #region Constructor

        public UploadViewModel(IAppService appService) : base(appService)
        {
            // Re-queries both commands' CanExecute when the values they test change; the null
            // checks cover a change arriving before the commands are created just below.
            PropertyChanged += (sender, args) =>
            {
                switch (args.PropertyName)
                {
                    case "Files":
                    case "Parent":
                        if (UploadCommand != null) { UploadCommand.RaiseCanExecuteChanged(); }
                        if (AddToQueueCommand != null) { AddToQueueCommand.RaiseCanExecuteChanged(); }
                        break;
                    case "FileName":
                        if (UploadCommand != null) { UploadCommand.RaiseCanExecuteChanged(); }
                        if (AddToQueueCommand != null) { AddToQueueCommand.RaiseCanExecuteChanged(); }
                        break;
                };
            };

            UploadCommand = new RelayCommand(ExecuteUploadCommand, CanExecuteUploadCommand);
            AddToQueueCommand = new RelayCommand(ExecuteAddToQueueCommand, CanExecuteAddToQueueCommand);

            // Keeps FileName in step with the selection: any add, remove or clear recomputes it.
            Files.CollectionChanged += Files_CollectionChanged;
        }

        #endregion

        #region State



        /// <summary>
        /// Clearing Files also nulls FileName through the collection handler; SupportsDetails is
        /// set to true after Parent = null has set it to false, so the order matters.
        /// </summary>
        public override void Reset()
        {
            Files.Clear();
            Parent = null;
            Details = null;
            FileName = null;
            _originalParent = null;
            SupportsDetails = true;
            MakeUploadsUnique = false;

            base.Reset();
        }


        /// <summary>
        /// Example: a single "report.pdf" gives FileName "report" when PreserveFileExtension is on
        /// and "report.pdf" when it is off; zero or two or more files give null.
        /// </summary>
        private void Files_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Files.Count == 1)
            {
                FileName = PreserveFileExtension ? Path.GetFileNameWithoutExtension(Files[0].Name) : Files[0].Name;
            }
            else
            {
                FileName = null;
            }
        }

		public ObservableCollection<LocalFileStream> Files { get; } = new ObservableCollection<LocalFileStream>();

        [Interceptor]
        public void AddFile(LocalFileStream file)
        {
            // Parent must be set first because the name is validated against it.
            Constraint.NotNull(() => Parent);


            // The name is computed before the file joins Files; with no files selected yet,
            // FileName reads null, so the raw name is checked. An invalid name returns silently
            // and leaves Files unchanged.
            if (! Core.CoreUtils.IsValidName(ComputeFileName(file.Name), Parent, false))
            {
                return;
            }


            Files.Add(file);
            UploadCommand.RaiseCanExecuteChanged();
            AddToQueueCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Parent must be set; the name is adjusted by CoreUtils against that folder.
        /// </summary>
        public string EnsureValidFileName(string name)
        {
            Constraint.NotNull(() => Parent);

            return Core.CoreUtils.EnsureValidName(name, Parent);
        }

      

        #endregion

        #region Helper Methods

        /// <summary>
        /// Linear scan using the caller's comparison; the lock check uses current-culture
        /// ignore-case here, while the overwrite check uses an ordinal ignore-case set.
        /// </summary>
        bool Contains(IEnumerable<string> list, string value, StringComparison comparison)
        {
            return list.Any(i => string.Equals(i, value, comparison));
        }

        [Interceptor]
        public async Task<bool> CheckParentForOverwriteSupport()
        {
            // Only connector-backed parents are checked against the server; any other parent
            // returns true at once.
            if (CoreUtils.IsConnectorItem(Parent))
            {
                IsBusy = true;
                


                // Stays false when the lambda returns early or does not reach its end, so the
                // caller does not upload.
                bool canContinue = false;


                await SafeActionExecute(async () =>
                    {
                        List<File> serverFiles = null;

                        try
                        {
                            // get parent entities which you can overwrite
                            var allFiles =
                                await
                                    MeldaRixClient.Items.Get(CoreUtils.GetEndpointUri(Parent), false)
                                        .Filter(new TypeFilter<File>())
                                        .Expand("Children,Children/LockedBy")
                                        .ExecuteAsync()
                                        .ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                            var folder = allFiles as Folder;
                            if (folder != null)
                            {
                                serverFiles = folder.Children.OfType<File>().ToList();
                            }
                        }
                        catch (ODataException)
                        {
                            // A failed children request is logged and treated as "no server
                            // files", which skips both checks and lets the upload continue.
                            AppService.LoggingService.Info("Unable to load children");
                            serverFiles = null;
                        }
                       


                        // A result that is not a Folder also leaves serverFiles null and skips the
                        // checks.
                        if (serverFiles != null)
                        {
                            var fileNames = GetComputedFileNames();
                            // check checked out
                            var checkedOutByOther = serverFiles.FirstOrDefault(x => 
                                    Contains(fileNames, x.FileName, StringComparison.CurrentCultureIgnoreCase) && 
                                        x.LockedBy != null && 
                                            !CoreUtils.IsCheckedOutByCurrentUser(x.LockedBy, MeldaRixClient).GetValueOrDefault(true));
                           
                            
                            
                            // A match needs a selected name, a non-null LockedBy and a false
                            // answer from IsCheckedOutByCurrentUser; a null answer counts as the
                            // current user and does not block.
                            if (checkedOutByOther != null)
                            {
                                
                                    MessengerInstance.Send(new UploadBlockedCheckedOutByOtherUserMessage(checkedOutByOther.LockedBy));
                                    return;
                                
                            }

                            var fileHashSet = GetFileNameHashSet();

                            // Example: selecting "Report.PDF" while the server holds "report.pdf"
                            // blocks when Overwrite is off, because the set ignores case.
                            if (!Overwrite && serverFiles.Any(x => fileHashSet.Contains(x.FileName)))
                            {
                                
                                    MessengerInstance.Send(new UploadBlockedOverwriteRequiredMessage());
                                    return;
                                
                            }
                            
                        }

                        
                        canContinue = true;
                    }, FolderBreadcrumb.Upload).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                    // IsBusy is cleared after the server check finishes, whether it passed or was
                    // blocked.
                    IsBusy = false;

                    return canContinue;

            }

            return true;
        }

      





        #endregion

        #region Commands

        #region Upload

        
        public RelayCommand UploadCommand
        {
            get { return _uploadCommand; }
            private set
            {
                if (_uploadCommand == value) return;
                _uploadCommand = value;
                OnPropertyChanged("UploadCommand");
            }
        }

        /// <summary>
        /// A single file needs a non-blank name; two or more files pass with FileName null, because
        /// their own names are used.
        /// </summary>
        protected virtual bool CanExecuteUploadCommand()
        {
            if (Files.Count == 1 && string.IsNullOrWhiteSpace(FileName))
            {
                return false;
            }

            return !Files.IsNullOrEmpty() && Parent != null;
        }

        [Interceptor]
        protected virtual async void ExecuteUploadCommand()
        {
            // The name check runs before the server check; a failure sends the invalid-name
            // message for the parent's url instead.
            if (HasValidFileName)
            {
                if (await CheckParentForOverwriteSupport().ConfigureAwait(AppConfig.ContinueOnCapturedContext))
                {
                    IsBusy = true;

                    // One batch id is shared by every file in this run; BatchLast is true only for
                    // the final index, e.g. i = 2 of three files.
                    var batchId = Guid.NewGuid().ToString("N");

                    var response = new UploadResponse();

                    for (int i = 0; i < Files.Count; i++)
                    {

                        var file = Files[i];
                        var fileToQueue = new UploadSpecificationRequest
                        {
                            FileName = ComputeFileName(file.Name),
                            ThreadCount = 1,
                            BatchLast = (i + 1 == Files.Count),
                            FileSize = file.Length,
                            BatchId = batchId,
                            Method = UploadMethod.Threaded,
                            Details = Details,
                            Overwrite = Overwrite,
                            ForceUnique = MakeUploadsUnique
                        };

                        // Parents with remote children and a redirection upload to the redirection
                        // URI rather than the folder's own URI.
                        if (Parent.HasRemoteChildren == true && Parent.Redirection != null)
                        {
                            fileToQueue.Parent = Parent.Redirection.Uri;
                        }
                        else
                        {
                            fileToQueue.Parent = Parent.GetObjectUri();
                        }

                        // Each file gets its own uploader that reads from the local stream.
                        var uploader = AppService.MeldaRixClient.GetAsyncFileUploader(fileToQueue, file.Stream);

                        try
                        {
                            var fileExtension = MeldaRixAnalyticsService.GetLowercasePathExtension(file.Name);
                            AppService.ReportingService.SendEvent(EventAction.GetUploadFile(fileExtension, file.Length));
                            var analyticsStopwatch = Stopwatch.StartNew();

                            var currentResponse = await uploader.UploadAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                            analyticsStopwatch.Stop();
                            // Example: 10,000,000 bytes in 4,000 ms gives 2,500,000 bytes per
                            // second, truncated to int when reported with the parent's zone.
                            double averageSpeed = file.Length / (analyticsStopwatch.ElapsedMilliseconds / 1000.0);
                            AppService.ReportingService.SendEvent(EventAction.GetUploadFileFinish(Parent.Zone, (int)averageSpeed));

                            response.AddRange(currentResponse);
                        }
                        catch (UploadException uploadEx)
                        {
                            // A failed file is reported and the loop moves on to the next file, so
                            // one failure does not stop the rest of the batch.
                            AppService.ReportingService.HandledException(uploadEx);
                        }
                        catch (ApplicationException appEx)
                        {
                            AppService.ReportingService.HandledException(appEx);
                        }
                        catch (Exception ex)
                        {
                            AppService.ReportingService.HandledException(ex);
                        }
                    }                    

                    // Sent after the loop whether or not individual files failed.
                    MessengerInstance.Send(new UploadCompleteMessage(Parent));

                    IsBusy = false;
                }
            }
            else
            {
                Constraint.NotNull(() => Parent.url);
                Utils.SendInvalidNameMessage(MessengerInstance, Parent.url);
            }
        }

        #endregion

        #region AddToQueue

        

        public RelayCommand AddToQueueCommand
        {
            get { return _addToQueueCommand; }
            private set
            {
                if (_addToQueueCommand == value) return;
                _addToQueueCommand = value;
                OnPropertyChanged("AddToQueueCommand");
            }
        }

        /// <summary>
        /// The queue has exactly the same enabling rules as the direct upload.
        /// </summary>
        protected bool CanExecuteAddToQueueCommand()
        {
            return CanExecuteUploadCommand();
        }

        [Interceptor]
        protected async void ExecuteAddToQueueCommand()
        {
            // Passes the same gates as the direct upload, but instead of uploading it sends one
            // message that carries every file with its computed name and the parent folder.
            if (HasValidFileName)
            {
                if (await CheckParentForOverwriteSupport().ConfigureAwait(AppConfig.ContinueOnCapturedContext))
                {

                    // Queued items carry the user's Overwrite choice, as the direct upload does,
                    // because the queue performs the actual upload.
                    var itemsToUpload =
                        Files.Select(
                            file =>
                                new FileToQueue()
                                {
                                    FileDescription = Details,
                                    FileName = ComputeFileName(file.Name),
                                    FileStream = file.Stream,
                                    ForceOverwrite = Overwrite,
                                    ForceUnique = MakeUploadsUnique
                                }).ToList();


                    MessengerInstance.Send(new AddToUploadQueueMessage()
                    {
                        ItemsToAdd = itemsToUpload,
                        ParentFolder = Parent
                    });
                }
            }
            else
            {
                Constraint.NotNull(() => Parent.url);
                Utils.SendInvalidNameMessage(MessengerInstance, Parent.url);
            }
        }

        /// <summary>
        /// OrdinalIgnoreCase makes names that differ only in case collapse into one entry.
        /// </summary>
        protected HashSet<string> GetFileNameHashSet()
        {
            var fileHashSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var name in GetComputedFileNames())
            {
                fileHashSet.Add(name);
            }
            return fileHashSet;
        }

        /// <summary>
        /// Evaluated lazily, so each enumeration recomputes the names from the current Files and
        /// FileName.
        /// </summary>
        protected IEnumerable<string> GetComputedFileNames()
        {
            return Files.Select(x => ComputeFileName(x.Name));
        }

        #endregion

        /// <summary>
        /// Example: for "data.xlsx" with FileName " Q3 ", the result is "Q3.xlsx" when
        /// PreserveFileExtension is on and "Q3" when it is off; a blank FileName, or more than one
        /// file, gives "data.xlsx".
        /// </summary>
        protected virtual string ComputeFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(FileName))
            {
                return name;
            }

            if (PreserveFileExtension)
            {
                return FileName.Trim() + Path.GetExtension(name);
            }

            return FileName.Trim();
        }

        #endregion

        #region FileName

        

        /// <summary>
        /// Setting FileName also notifies HasValidFileName and FileNameWithExtension, which both
        /// derive from it.
        /// </summary>
        public string FileName
        {
            get
            {
                if (Files.Count != 1)
                {
                    return null;
                }
                return _fileName;
            }
            set
            {
                if (Set(ref _fileName, value, "FileName"))
                {
                    RaisePropertyChanged("HasValidFileName");
                    RaisePropertyChanged("FileNameWithExtension");
                }
            }
        }


        /// <summary>
        /// Example: FileName "report" with a single "report.pdf" and PreserveFileExtension on gives
        /// "report.pdf".
        /// </summary>
        public string FileNameWithExtension
        {
            get
            {
                if (Files.Count == 0)
                {
                    return null;
                }

                if (PreserveFileExtension)
                {
                    return FileName + Path.GetExtension(Files[0].Name);
                }

                return FileName;
            }
        }

        /// <summary>
        /// Toggling this does not recompute FileName; it only notifies the bindings that depend on
        /// it.
        /// </summary>
        public bool PreserveFileExtension
        {
            get
            {
                return _preserveFileExtension;
            }
            set
            {
                if (_preserveFileExtension != value)
                {
                    _preserveFileExtension = value;
                    OnPropertyChanged("FileNameWithExtension");
                    OnPropertyChanged("PreserveFileExtension");
                }
            }
        }


        #endregion

        #region Parent

        public Folder Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                // SupportsDetails follows the FileDetails capability of a parent that has a url; a
                // null parent or a missing url sets it to false.
                Set(ref _parent, value, "Parent");

                if (_originalParent != null)
                {
                     _originalParent = Parent;
                }
                
                if (Parent != null && Parent.url != null)
                {
                    SupportsDetails = CapabilityService.GetCapabilities(Parent).ContainsKey(CapabilityName.FileDetails);                    
                }
                else
                {
                    SupportsDetails = false;
                }
            }
        }

        #endregion

        #region HasValidFileName

        /// <summary>
        /// Every computed name must be valid in Parent; with Parent set and no files, All over an
        /// empty sequence gives true.
        /// </summary>
        public virtual bool HasValidFileName
        {
            get
            {
                if (Parent == null)
                {
                    return false;
                }

                return GetComputedFileNames().All(childFileName => Core.CoreUtils.IsValidName(childFileName, Parent, false));
            }
        }

        #endregion

        #region SupportsDetails

        public bool SupportsDetails
        {
            get
            {
                return _supportsDetails;
            }
            protected set
            {
                if (_supportsDetails != value)
                {
                    _supportsDetails = value;
                    OnPropertyChanged("SupportsDetails");
                }
            }
        }
               
        #endregion
        #region Overwrite

        /// <summary>
        /// Checked by CheckParentForOverwriteSupport and passed on with every direct or queued
        /// file.
        /// </summary>
        public bool Overwrite
        {
            get
            {
                return _overwrite;
            }
            set
            {
                if (_overwrite != value)
                {
                    _overwrite = value;
                    OnPropertyChanged("Overwrite");
                }
            }
        }

        #endregion

        #region Details

        public string Details
        {
            get
            {
                return _details;
            }
            set
            {
                if (_details != value)
                {
                    _details = value;
                    OnPropertyChanged("Details");    
                }
            }
        }


        #endregion

        #region MakeUploadsUnique

        /// <summary>
        /// Sent as ForceUnique with each direct or queued file; Reset sets it back to false.
        /// </summary>
        public bool MakeUploadsUnique
        {
            get
            {
                return _makeUploadsUnique;
            }
            set
            {
                if (_makeUploadsUnique != value)
                {
                    _makeUploadsUnique = value;
                    OnPropertyChanged("MakeUploadsUnique");
                }
            }
        }

        #endregion
    }
}
