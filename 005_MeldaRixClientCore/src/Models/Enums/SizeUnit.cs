/*
 * Byte size units in ascending order, B as zero through YB.
 */
namespace MeldaRix.Client.Core.Models.Enums
{
    public enum SizeUnit
    {
        B,
        KB,
        MB,
        GB,
        TB,
        PB,
        EB,
        ZB,
        YB
    }
}
