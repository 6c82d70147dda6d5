/*
 * Checks that Arrange keeps the anchor where it is and places the other displays around it, in the
 * given order, for each template. It also checks that the result message names the template and
 * that the input list is left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DisplayAlign.Models;
using DisplayAlign.Services;
using Xunit;

namespace DisplayAlign.Tests
{
    public class QuickLayoutServiceTests
    {
        /// <summary>
        /// The other displays start at (9000, 9000), so any other position in the result shows that
        /// Arrange moved them.
        /// </summary>
        private static List<DisplayInfo> Example(int anchorX, int anchorY)
        {
            return new List<DisplayInfo>
            {
                new DisplayInfo { DeviceName = "A", X = anchorX, Y = anchorY, Width = 1920, Height = 1080, IsPrimary = true },
                new DisplayInfo { DeviceName = "B", X = 9000, Y = 9000, Width = 2560, Height = 1440 },
                new DisplayInfo { DeviceName = "C", X = 9000, Y = 9000, Width = 1920, Height = 1080 },
                new DisplayInfo { DeviceName = "D", X = 9000, Y = 9000, Width = 1920, Height = 1080 }
            };
        }

        /// <summary>
        /// Horizontal traced with the order C, B, D: C starts at 1920 (A's width), B at 1920 + 1920
        /// = 3840, and D at 3840 + 2560 = 6400. Grid puts two displays per row, and its second row
        /// starts at y 1080, below A. AnchorLeftGrid starts from (-1920, 300): C goes at 0, B at
        /// 1920, and D starts a new row at 300 + 1440, the height of the taller B.
        /// </summary>
        [Theory]
        [InlineData(QuickLayoutTemplate.Horizontal, 0, 0, "横向排列", "A(0,0) B(3840,0) C(1920,0) D(6400,0)")]
        [InlineData(QuickLayoutTemplate.Vertical, 0, 0, "纵向排列", "A(0,0) B(0,2160) C(0,1080) D(0,3600)")]
        [InlineData(QuickLayoutTemplate.Grid, 0, 0, "网格排列", "A(0,0) B(0,1080) C(1920,0) D(2560,1080)")]
        [InlineData(QuickLayoutTemplate.AnchorLeftGrid, -1920, 300, "锚点居左", "A(-1920,300) B(1920,300) C(0,300) D(0,1740)")]
        public void ArrangePlacesTheOthersAroundTheAnchorInOrder(QuickLayoutTemplate template, int anchorX, int anchorY, string templateName, string expected)
        {
            List<DisplayInfo> displays = Example(anchorX, anchorY);

            QuickLayoutResult result = QuickLayoutService.Arrange(displays, "A", new[] { "C", "B", "D" }, template);

            Assert.Equal(expected, string.Join(" ", result.Displays.Select(display => $"{display.DeviceName}({display.X},{display.Y})")));
            Assert.Contains(templateName, result.Message);
            // B still sits at 9000 in the input list, so Arrange returns new display objects
            // instead of moving the given ones.
            Assert.Equal(9000, displays[1].X);
        }

        [Fact]
        public void ArrangeRefusesAnUnknownAnchor()
        {
            // Arrange throws when the anchor name matches no display.
            Assert.Throws<InvalidOperationException>(() => QuickLayoutService.Arrange(Example(0, 0), "X", new[] { "B", "C", "D" }, QuickLayoutTemplate.Grid));
        }
    }
}
