/*
 * Upload view model for media that names every uploaded file from one editable prefix, which
 * starts as "Photo" and is restored by Reset.
 */
using System.Linq;
using AutoNotifier;
using MeldaRix.Client.Core;
using MeldaRix.Client.Services;

namespace MeldaRix.Client.ViewModels
{
    [NotifyPropertyChanged]
    public class UploadMediaViewModel : UploadViewModel
    {
        public UploadMediaViewModel(IAppService appService)
            : base(appService)
        {
            FilePrefix = "Photo";
        }

        public override void Reset()
        {
            base.Reset();
            FilePrefix = "Photo";
        }

        /// <summary>
        /// With one file the prefix alone is the name. With several, the name passed in is
        /// appended: prefix "Photo" and name "a.jpg" give "Photo_a.jpg".
        /// </summary>
        protected override string ComputeFileName(string name)
        {
            if (Files.Count == 1)
            {
                return FilePrefix;
            }
            return FilePrefix + "_" + name;
        }

        protected override bool CanExecuteUploadCommand()
        {
            return base.CanExecuteUploadCommand() && !string.IsNullOrWhiteSpace(FilePrefix);
        }

        /// <summary>
        /// False without a Parent folder; otherwise every computed name must be valid in that
        /// folder.
        /// </summary>
        public override bool HasValidFileName
        {
            get
            {
                if (Parent == null)
                {
                    return false;
                }
                return GetComputedFileNames()
                    .All(childFileName => CoreUtils.IsValidName(childFileName, Parent, false));
            }
        }

        /// <summary>
        /// The getter trims, so " Pic " reads as "Pic". A change refreshes both commands'
        /// CanExecute, which rejects a blank prefix.
        /// </summary>
        [NotifyProperty(EvaluatedMembers = new[] { "HasValidFileName" })]
        public string FilePrefix
        {
            get
            {
                return filePrefix.Trim();
            }
            set
            {
                // ReSharper disable once PossibleUnintendedReferenceComparison
                if (Set(ref filePrefix, value))
                {
                    AddToQueueCommand.RaiseCanExecuteChanged();
                    UploadCommand.RaiseCanExecuteChanged();
                }
            }
        }
        private string filePrefix;
    }
}
