/*
 * In SaveJobCommand, only Create registers a scheduler task; Update only writes the job file.
 */
namespace MeldaRix.Lorroro.ViewModels
{
    public enum JobSaveMode
    {
        Create,
        Update
    }
}
