using System;
using System.Collections.Generic;
using System.Linq;
using DisplayAlign.Models;

namespace DisplayAlign.Services
{
    public static class QuickLayoutService
    {
        /// <summary>
        /// Places copies of the displays around the anchor, which keeps its position. For example,
        /// anchor A 1920×1080 at (0, 0) with the order C, B (2560×1440) gives A(0, 0) C(1920, 0)
        /// B(3840, 0) for Horizontal. Displays missing from the order keep their positions.
        /// </summary>
        public static QuickLayoutResult Arrange(IReadOnlyCollection<DisplayInfo> displays, string anchorDeviceName, IReadOnlyList<string> orderedDeviceNames, QuickLayoutTemplate template)
        {
            List<DisplayInfo> result = displays.Select(display => display.Clone()).ToList();
            DisplayInfo anchor = Find(result, anchorDeviceName, "找不到锚点显示器：");
            List<DisplayInfo> others = orderedDeviceNames.Select(name => Find(result, name, "找不到显示器：")).ToList();
            List<DisplayInfo> all = new[] { anchor }.Concat(others).ToList();

            switch (template)
            {
                case QuickLayoutTemplate.Horizontal:
                    PlaceRows(all, anchor.X, anchor.Y, all.Count);
                    break;
                case QuickLayoutTemplate.Vertical:
                    PlaceRows(all, anchor.X, anchor.Y, 1);
                    break;
                case QuickLayoutTemplate.Grid:
                    PlaceRows(all, anchor.X, anchor.Y, ColumnsFor(all.Count));
                    break;
                default:
                    PlaceRows(others, anchor.Right, anchor.Y, ColumnsFor(others.Count));
                    break;
            }

            string message = string.Format("已按{0}放置 {1} 台显示器，锚点为显示器 {2}。", TemplateName(template), all.Count, anchor.DeviceNumber);
            return new QuickLayoutResult(result, message);
        }

        private static DisplayInfo Find(List<DisplayInfo> displays, string deviceName, string error)
        {
            return displays.FirstOrDefault(display => display.DeviceName == deviceName)
                ?? throw new InvalidOperationException(error + deviceName);
        }

        /// <summary>
        /// The side of the smallest square grid that holds the displays; 3 displays give 2 columns.
        /// </summary>
        private static int ColumnsFor(int count)
        {
            return Math.Max(1, (int)Math.Ceiling(Math.Sqrt(count)));
        }

        /// <summary>
        /// Fills rows of the given width left to right from (left, top). Each display starts at the
        /// right edge of the one before, and each row starts under the tallest display above it.
        /// </summary>
        private static void PlaceRows(List<DisplayInfo> displays, int left, int top, int columns)
        {
            for (int rowStart = 0; rowStart < displays.Count; rowStart += columns)
            {
                List<DisplayInfo> row = displays.Skip(rowStart).Take(columns).ToList();
                int x = left;
                foreach (DisplayInfo display in row)
                {
                    display.X = x;
                    display.Y = top;
                    x = display.Right;
                }

                top += row.Max(display => display.Height);
            }
        }

        private static string TemplateName(QuickLayoutTemplate template)
        {
            switch (template)
            {
                case QuickLayoutTemplate.Horizontal:
                    return "横向排列";
                case QuickLayoutTemplate.Vertical:
                    return "纵向排列";
                case QuickLayoutTemplate.Grid:
                    return "网格排列";
                default:
                    return "锚点居左";
            }
        }
    }
}
