/*
 * Checks that the layout rules refuse displays whose rectangles share any area, while accepting
 * displays whose edges only touch.
 */
using System;
using DisplayAlign.Models;
using DisplayAlign.Services;
using Xunit;

namespace DisplayAlign.Tests
{
    public class DisplayLayoutRulesTests
    {
        [Fact]
        public void OverlapIsRefusedAndASharedEdgePasses()
        {
            var first = new DisplayInfo { DeviceName = @"\\.\DISPLAY1", X = 0, Y = 0, Width = 1920, Height = 1080 };
            // `first` covers x 0–1919 and y 0–1079, so a display starting at (1919, 1079) shares
            // exactly one pixel with it.
            var overlapping = new DisplayInfo { DeviceName = @"\\.\DISPLAY2", X = 1919, Y = 1079, Width = 1920, Height = 1080 };
            // Starting at 1920 (0 + 1920 wide) only touches the right edge; `below`, starting at y
            // 1080, touches the bottom edge in the same way.
            var besideIt = new DisplayInfo { DeviceName = @"\\.\DISPLAY3", X = 1920, Y = 0, Width = 1920, Height = 1080 };
            var below = new DisplayInfo { DeviceName = @"\\.\DISPLAY4", X = 0, Y = 1080, Width = 1920, Height = 1080 };

            var error = Assert.Throws<InvalidOperationException>(() => DisplayLayoutRules.Validate(new[] { first, overlapping }));
            // With no WindowsNumber set, the message numbers the displays 1 and 2, their order in
            // the array.
            Assert.Equal("显示器 1 与显示器 2 不能重叠。", error.Message);
            DisplayLayoutRules.Validate(new[] { first, besideIt, below });
        }
    }
}
