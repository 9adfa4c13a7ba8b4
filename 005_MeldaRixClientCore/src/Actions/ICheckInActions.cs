using System;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.AppModel;
using MeldaRix.Client.Core.Services;

namespace MeldaRix.Client.Core.Actions
{
    /// <summary>
    /// Check-in, check-out and file-lock operations, chosen by CheckInMode.
    /// </summary>
    public interface ICheckInActions
    {
        /// <summary>
        /// Works out which mechanism an item supports; NotSupported means neither can be used.
        /// </summary>
        CheckInMode GetSupportedCheckInMode(CapabilityService capabilities, Item item);

        /// <summary>
        /// Returns the loaded file together with its resolved mode.
        /// </summary>
        Task<ActionResult<Tuple<File, CheckInMode>>> LoadAsync(File file, CapabilityService capabilities);

        Task<ActionResult<Tuple<File, CheckInMode>>> LoadAsync(Uri uri, CapabilityService capabilities);

        bool CanCheckIn(File file, CheckInMode mode);

        Task<ActionResult> CheckInAsync(File file, CheckInMode mode);

        /// <summary>
        /// Determines if a file can be checked in with a note.
        /// </summary>
        /// <param name="file">The file to operate on.</param>
        /// <param name="mode">
        /// The checkin mode; used to determine if the note is allowed from
        /// the backend.
        /// </param>
        /// <returns><c>true</c> if check in with note can be performed.</returns>
        /// <seealso cref="CanCheckIn"/>
        bool CanCheckInWithNote(File file, CheckInMode mode);

        /// <summary>
        /// Checks in a file with a note.
        /// </summary>
        /// <param name="file">The file to check in.</param>
        /// <param name="note">The note to attach to the file.</param>
        Task<ActionResult> CheckInWithNoteAsync(File file, string note);

        bool CanDiscardCheckOut(File file, CheckInMode mode);

        Task<ActionResult> DiscardCheckOutAsync(File file, CheckInMode mode);

        bool CanCheckOut(Item item, CheckInMode mode);

        /// <summary>
        /// fileLockHours defaults to 24.
        /// </summary>
        Task<ActionResult> CheckOutAsync(File file, CheckInMode mode, int fileLockHours = CheckInActions.FileLockHoursDefault);

        /// <summary>
        /// Takes an AppFile rather than a File and returns a status text.
        /// </summary>
        Task<ActionResult<String>> LoadStatusAsync(AppFile file, CheckInMode mode);
    }
}
