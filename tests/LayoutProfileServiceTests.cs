/*
 * Covers the profile service in both directions: a saved profile must load back with every field
 * intact, and each broken rule must make Load throw SerializationException with its own message.
 * Both tests start from the same two-display profile built by Create.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using DisplayAlign.Models;
using DisplayAlign.Services;
using Xunit;

namespace DisplayAlign.Tests
{
    public class LayoutProfileServiceTests
    {
        private readonly LayoutProfileService _service = new LayoutProfileService();

        private LayoutProfile Create()
        {
            // The padded name checks that Create trims it. The left display has a negative X, a
            // monitor id and a Windows number, while the primary has neither of the last two, so
            // both shapes pass through serialization.
            return _service.Create("  办公室  ", "左侧竖屏", new[]
            {
                new DisplayInfo { DeviceName = @"\\.\DISPLAY1", MonitorId = "MONITOR\\ABC1234", FriendlyName = "Left", WindowsNumber = 2, X = -1920, Y = 0, Width = 1920, Height = 1080 },
                new DisplayInfo { DeviceName = @"\\.\DISPLAY2", FriendlyName = "Main", X = 0, Y = 0, Width = 2560, Height = 1440, IsPrimary = true }
            });
        }

        [Fact]
        public void SavedProfileLoadsBackUnchanged()
        {
            // GetTempFileName creates an empty file, and Save writes over it.
            string path = Path.GetTempFileName();
            _service.Save(path, Create());

            LayoutProfile loaded = _service.Load(path);

            Assert.Equal("办公室", loaded.Name);
            Assert.Equal("左侧竖屏", loaded.Notes);
            // Create stamps format version 1, the only version Load accepts (see the version 2
            // case below).
            Assert.Equal(1, loaded.FormatVersion);
            Assert.Equal(AppInfo.Version, loaded.ApplicationVersion);
            Assert.Equal(2, loaded.Displays.Count);
            LayoutProfileDisplay left = loaded.Displays[0];
            // Comparing one tuple checks all nine fields at once, including the nullable number
            // and the negative X.
            Assert.Equal((@"\\.\DISPLAY1", "MONITOR\\ABC1234", "Left", (int?)2, -1920, 0, 1920, 1080, false),
                (left.DeviceName, left.MonitorId, left.FriendlyName, left.WindowsNumber, left.X, left.Y, left.Width, left.Height, left.IsPrimary));
            Assert.True(loaded.Displays[1].IsPrimary);
        }

        [Fact]
        public void LoadRefusesMalformedProfiles()
        {
            string path = Path.GetTempFileName();
            // A JSON null reads back as no object at all, and Load reports it with the same
            // exception type it uses for rule breaks.
            File.WriteAllText(path, "null");
            Assert.Equal("布局文件内容为空或格式不正确。", Assert.Throws<SerializationException>(() => _service.Load(path)).Message);

            // Each case breaks one rule on an otherwise valid profile, so the expected message
            // shows which check fired. The two primary cases cover zero primaries and two
            // primaries.
            var cases = new List<(Action<LayoutProfile> Break, string Message)>
            {
                (profile => profile.FormatVersion = 2, "不支持的布局文件版本：2。"),
                (profile => profile.Name = " ", "布局文件缺少方案名称。"),
                (profile => profile.Displays.Clear(), "布局文件中没有显示器信息。"),
                (profile => profile.Displays[1].IsPrimary = false, "布局文件必须包含且只能包含一台主显示器。"),
                (profile => profile.Displays[0].IsPrimary = true, "布局文件必须包含且只能包含一台主显示器。"),
                (profile => profile.Displays[0].Width = 0, "布局文件包含无效的显示器分辨率。")
            };
            foreach (var (breakProfile, message) in cases)
            {
                LayoutProfile profile = Create();
                breakProfile(profile);
                // Save accepts the broken profile without complaint, so only Load checks these
                // rules; each Save replaces the previous case's file.
                _service.Save(path, profile);

                Assert.Equal(message, Assert.Throws<SerializationException>(() => _service.Load(path)).Message);
            }
        }
    }
}
