using System.Threading.Tasks;

namespace MeldaRix.Client.Core.Extensions
{
    /// <summary>Provides extensions for the Task class.</summary>
    public static class TaskExtensions
    {
        #region public static methods

        /// <summary>Forgets a task so that errors are not thrown when it is unobserved.</summary>
        /// <param name="task">A task for which to not throw an exception when unobserved.</param>
        public static void Forget(this Task task)
        {
            // Nothing here waits on the task, so the caller continues at once.
            task.ConfigureAwait(continueOnCapturedContext: false);
        }

        #endregion
    }
}
