/*
 * Checks that no two display rectangles overlap, testing each pair once and reporting the first
 * overlapping pair by DeviceNumber; Validate turns a failed check into an
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DisplayAlign.Models;

namespace DisplayAlign.Services
{
    public static class DisplayLayoutRules
    {
        public static void Validate(IReadOnlyCollection<DisplayInfo> displays)
        {
            if (!TryValidate(displays, out string error))
            {
                throw new InvalidOperationException(error);
            }
        }

        public static bool TryValidate(IReadOnlyCollection<DisplayInfo> displays, out string error)
        {
            List<DisplayInfo> all = displays.ToList();

            for (int firstIndex = 0; firstIndex < all.Count; firstIndex++)
            {
                for (int secondIndex = firstIndex + 1; secondIndex < all.Count; secondIndex++)
                {
                    if (Overlaps(all[firstIndex], all[secondIndex]))
                    {
                        error = "显示器 " + all[firstIndex].DeviceNumber + " 与显示器 " + all[secondIndex].DeviceNumber + " 不能重叠。";
                        return false;
                    }
                }
            }

            error = string.Empty;
            return true;
        }

        public static bool HasVerticalOverlap(DisplayInfo a, DisplayInfo b)
        {
            // The strict comparison means touching edges do not overlap: a spanning Y 0–1080 and b
            // starting at Y 1080 give min 1080 > max 1080, which is false.
            return Math.Min(a.Bottom, b.Bottom) > Math.Max(a.Y, b.Y);
        }

        public static bool HasHorizontalOverlap(DisplayInfo a, DisplayInfo b)
        {
            return Math.Min(a.Right, b.Right) > Math.Max(a.X, b.X);
        }

        private static bool Overlaps(DisplayInfo a, DisplayInfo b)
        {
            // Two rectangles overlap only when both their horizontal and vertical spans intersect,
            // so displays side by side that share a vertical range still pass.
            return HasHorizontalOverlap(a, b) && HasVerticalOverlap(a, b);
        }
    }
}
