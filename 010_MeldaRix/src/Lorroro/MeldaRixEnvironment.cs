namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Represents the MeldaRix Environment
    /// </summary>
    public enum MeldaRixEnvironment
    {
        /// <summary>
        /// Member order fixes the underlying values: Test is 0, Stage is 1 and Production is 2.
        /// Inserting or reordering members changes any stored numeric value.
        /// </summary>
        Test,
        Stage,
        Production
    }
}
