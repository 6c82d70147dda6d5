/*
 * Builds layout profiles from the current displays and reads and writes them as indented UTF-8
 * JSON with DataContractJsonSerializer. Create copies each display's identity, position, size and
 * primary flag into a LayoutProfileDisplay. Save writes the profile. Load deserializes it and then
 * runs Validate, so any profile it returns has passed those checks; failures surface as
 * SerializationException.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using DisplayAlign.Models;

namespace DisplayAlign.Services
{
    public sealed class LayoutProfileService
    {
        /// <summary>
        /// One serializer instance for LayoutProfile is shared by Save and Load.
        /// </summary>
        private static readonly DataContractJsonSerializer Serializer = new DataContractJsonSerializer(typeof(LayoutProfile));

        public LayoutProfile Create(string name, string notes, System.Collections.Generic.IReadOnlyCollection<DisplayInfo> displays)
        {
            // Name and notes are trimmed, and CreatedAt is local time with its UTC offset, such as
            // 2024-01-02T03:04:05+08:00.
            return new LayoutProfile
            {
                ApplicationVersion = AppInfo.Version,
                Name = name.Trim(),
                Notes = notes.Trim(),
                CreatedAt = DateTimeOffset.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz"),
                Displays = displays.Select(display => new LayoutProfileDisplay
                {
                    DeviceName = display.DeviceName,
                    MonitorId = display.MonitorId,
                    FriendlyName = display.FriendlyName,
                    WindowsNumber = display.WindowsNumber,
                    X = display.X,
                    Y = display.Y,
                    Width = display.Width,
                    Height = display.Height,
                    IsPrimary = display.IsPrimary
                }).ToList()
            };
        }

        public void Save(string path, LayoutProfile profile)
        {
            // File.Create overwrites an existing file; the writer is created with ownsStream
            // false, so the outer using is what closes the file.
            using (FileStream stream = File.Create(path))
            using (System.Xml.XmlDictionaryWriter writer = JsonReaderWriterFactory.CreateJsonWriter(stream, Encoding.UTF8, false, true, "  "))
            {
                Serializer.WriteObject(writer, profile);
                // Flushing before disposal pushes any buffered JSON into the stream while it is
                // still open.
                writer.Flush();
            }
        }

        public LayoutProfile Load(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                LayoutProfile profile = Serializer.ReadObject(stream) as LayoutProfile;
                if (profile == null)
                {
                    throw new SerializationException("布局文件内容为空或格式不正确。");
                }

                Validate(profile);
                return profile;
            }
        }

        private static void Validate(LayoutProfile profile)
        {
            // Any FormatVersion at or below zero, or above 1, is rejected, so files written in a
            // newer format fail to load.
            if (profile.FormatVersion <= 0 || profile.FormatVersion > 1)
            {
                throw new SerializationException(string.Format("不支持的布局文件版本：{0}。", profile.FormatVersion));
            }

            if (string.IsNullOrWhiteSpace(profile.Name))
            {
                throw new SerializationException("布局文件缺少方案名称。");
            }

            if (profile.Displays == null || profile.Displays.Count == 0)
            {
                throw new SerializationException("布局文件中没有显示器信息。");
            }

            // A profile with no primary display or with several primary displays is rejected.
            if (profile.Displays.Count(display => display.IsPrimary) != 1)
            {
                throw new SerializationException("布局文件必须包含且只能包含一台主显示器。");
            }

            if (profile.Displays.Any(display => display.Width <= 0 || display.Height <= 0))
            {
                throw new SerializationException("布局文件包含无效的显示器分辨率。");
            }
        }
    }
}
