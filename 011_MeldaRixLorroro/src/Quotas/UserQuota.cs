/*
 * Per-user quota state; every field is nullable, so null marks a value that is not set.
 */
namespace MeldaRix.Lorroro.Quotas
{
    public class UserQuota
    {
        public bool? IsActive { get; set; }
        public int? Limit { get; set; }
        public bool? IsCustom { get; set; }
        public int? PercentUsed { get; set; }
        public bool? HardLimitEnabled { get; set; }
    }


}
