/*
 * Reads, checks and applies layouts through the service. Because display state lasts for the whole
 * run, the apply test restores the original layout in a finally block so the other tests still see
 * the starting positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DisplayAlign.Models;
using DisplayAlign.Services;
using Xunit;

namespace DisplayAlign.Tests
{
    /// <summary>
    /// Runs the service against the user32 stand-in in stubs/user32, whose displays keep their
    /// state for the whole run: DISPLAY2 primary at (0, 0), DISPLAY1 to its left, DISPLAY4 to its
    /// right, and DISPLAY3 not attached.
    /// </summary>
    public class NativeDisplayServiceTests
    {
        private readonly NativeDisplayService _service = new NativeDisplayService();

        /// <summary>
        /// Formats each display as "\\.\DISPLAY2(0,0)", so a whole layout can be compared as a
        /// single string.
        /// </summary>
        private static string Positions(IEnumerable<DisplayInfo> displays)
        {
            return string.Join(" ", displays.Select(display => $"{display.DeviceName}({display.X},{display.Y})"));
        }

        [Fact]
        public void GetDisplaysListsTheAttachedMonitorsPrimaryFirst()
        {
            IReadOnlyList<DisplayInfo> displays = _service.GetDisplays();

            // The primary comes first, and the order is not by device name; the Windows numbers 1,
            // 3, 2 also differ from the digits in the device names.
            Assert.Equal(@"\\.\DISPLAY2(0,0) \\.\DISPLAY1(-1920,0) \\.\DISPLAY4(2560,0)", Positions(displays));
            Assert.Equal(new int?[] { 1, 3, 2 }, displays.Select(display => display.WindowsNumber));
            Assert.Equal(new[] { true, false, false }, displays.Select(display => display.IsPrimary));
            DisplayInfo primary = displays[0];
            // The primary's width of 2560 is why DISPLAY4, at x 2560, sits exactly against its
            // right edge.
            Assert.Equal(("Fabrikam F27Q", @"MONITOR\FAB0027\{4d36e96e-e325-11ce-bfc1-08002be10318}\0002", 2560, 1440),
                (primary.FriendlyName, primary.MonitorId, primary.Width, primary.Height));
        }

        [Fact]
        public void ApplyShiftsTheLayoutToThePrimaryAndCommitsIt()
        {
            IReadOnlyList<DisplayInfo> original = _service.GetDisplays();
            // Anchored on DISPLAY1 at (-1920, 0), the row puts the primary at (1920, 0).
            QuickLayoutResult row = QuickLayoutService.Arrange(original, @"\\.\DISPLAY1", new[] { @"\\.\DISPLAY4", @"\\.\DISPLAY2" }, QuickLayoutTemplate.Horizontal);
            try
            {
                // The row sent is DISPLAY1 at -1920, DISPLAY4 at 0 and DISPLAY2 at 1920, and Apply
                // shifts it by -1920 so the primary sits at 0: DISPLAY1 moves to -3840 and
                // DISPLAY4 to -1920.
                _service.Apply(row.Displays);

                Assert.Equal(@"\\.\DISPLAY2(0,0) \\.\DISPLAY1(-3840,0) \\.\DISPLAY4(-1920,0)", Positions(_service.GetDisplays()));
            }
            finally
            {
                // Restoring the layout here runs even when the assertion fails, so the displays
                // are back in their starting state for the other tests.
                _service.Apply(original);
            }
        }

        [Fact]
        public void ValidateAndApplyRefuseBrokenLayouts()
        {
            List<DisplayInfo> overlapping = _service.GetDisplays().ToList();
            // DISPLAY1 then spans x 100–2019, inside the primary's 0–2559, and the message names
            // the Windows numbers 1 and 3 rather than list positions.
            overlapping[1].X = 100;
            Assert.Equal("显示器 1 与显示器 3 不能重叠。", Assert.Throws<InvalidOperationException>(() => _service.Validate(overlapping)).Message);

            List<DisplayInfo> twoPrimaries = _service.GetDisplays().ToList();
            twoPrimaries[2].IsPrimary = true;
            // Apply refuses a second primary with the same kind of exception that Validate throws.
            Assert.Equal("显示器布局必须且只能包含一个主显示器。", Assert.Throws<InvalidOperationException>(() => _service.Apply(twoPrimaries)).Message);
        }
    }
}
