/*
 * Turns a byte count into localized size text by scaling it to the largest 1024-based unit that
 * keeps the value at least 1. There is a two-decimal variant and a whole-number variant. The out
 * overloads also hand back the scaled number and the unit, and SizeUnitToString supplies the unit
 * label from CoreAppResources.Current.
 */
using System;
using MeldaRix.Client.Core.Models.Enums;
using MeldaRix.Client.Core.Services;

namespace MeldaRix.Client.Core.Models.Helpers
{
    public class FileSizeHelper
    {
        /// <summary>
        /// Convenience overload that throws away the scaled value and unit.
        /// </summary>
        public static string GetFileSizeStringFromBytes(long bytes) {
            double size;
            SizeUnit unit;
            return GetFileSizeStringFromBytes(bytes, out size, out unit);
        }

        public static string GetFileSizeStringFromBytes(long bytes, out double adjustedSize, out SizeUnit sizeUnit) {
            if (bytes > 0L)
            {
                // Floor of log base 1024 counts the whole powers of 1024. For example, 1536 bytes
                // gives log 1.058, so 1 group and 1536 / 1024 = 1.5, shown as "1.50" with the
                // kilobyte label.
                var digitGroups = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
                adjustedSize = Math.Round((bytes/Math.Pow(1024, digitGroups)), 4);
                // The group count is cast straight to SizeUnit, so the enum's values must count
                // powers of 1024 from 0 (B = 0, KB = 1, and so on).
                sizeUnit = (SizeUnit) digitGroups;
            }
            else
            {
                adjustedSize = 0D;
                sizeUnit = SizeUnit.B;
            }
            return $"{adjustedSize:F2} {SizeUnitToString(sizeUnit)}";
        }

        public static string GetFileSizeStringFromBytesRounded(long bytes) {
            double size;
            SizeUnit unit;
            return GetFileSizeStringFromBytesRounded(bytes, out size, out unit);
        }

        /// <summary>
        /// Same scaling as the two-decimal version. Only the F0 format below differs, rounding the
        /// scaled value to a whole number.
        /// </summary>
        public static string GetFileSizeStringFromBytesRounded(long bytes, out double adjustedSize, out SizeUnit sizeUnit) {
            if (bytes > 0L)
            {
                var digitGroups = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
                adjustedSize = Math.Round((bytes/Math.Pow(1024, digitGroups)), 4);
                sizeUnit = (SizeUnit) digitGroups;
            }
            else
            {
                adjustedSize = 0D;
                sizeUnit = SizeUnit.B;
            }
            return $"{adjustedSize:F0} {SizeUnitToString(sizeUnit)}";
        }

        public static string SizeUnitToString(SizeUnit unit) {
            switch (unit)
            {
                case SizeUnit.B:
                    return CoreAppResources.Current.Bytes;
                case SizeUnit.KB:
                    return CoreAppResources.Current.Kilobytes;
                case SizeUnit.MB:
                    return CoreAppResources.Current.Megabytes;
                case SizeUnit.GB:
                    return CoreAppResources.Current.Gigabytes;
                case SizeUnit.TB:
                    return CoreAppResources.Current.Terabytes;
                case SizeUnit.PB:
                    return CoreAppResources.Current.Petabytes;
                case SizeUnit.EB:
                    return CoreAppResources.Current.Exabytes;
                case SizeUnit.ZB:
                    return CoreAppResources.Current.Zettabytes;
                case SizeUnit.YB:
                    return CoreAppResources.Current.Yottabytes;
                // A unit outside the listed cases yields an empty label, leaving the text as the
                // number and a trailing space.
                default:
                    return "";
            }
        }
    }
}
