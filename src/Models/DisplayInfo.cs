using System.Linq;

namespace DisplayAlign.Models;

/// <summary>
/// One monitor on the virtual desktop; for example, \\.\DISPLAY2 at (1920, 0) sized 2560×1440
/// has Right 4480 and Bottom 1440.
/// </summary>
public sealed class DisplayInfo
{
    /// <summary>
    /// GDI name such as \\.\DISPLAY1.
    /// </summary>
    public string DeviceName { get; set; } = string.Empty;
    public string MonitorId { get; set; } = string.Empty;
    public string FriendlyName { get; set; } = string.Empty;

    /// <summary>
    /// The number Windows' display settings show, or null when it could not be read.
    /// </summary>
    public int? WindowsNumber { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public bool IsPrimary { get; set; }

    public int Right => X + Width;
    public int Bottom => Y + Height;

    /// <summary>
    /// The number shown to users: WindowsNumber where known, else the digits of the GDI name, so
    /// \\.\DISPLAY2 gives "2".
    /// </summary>
    public string DeviceNumber => WindowsNumber?.ToString() ?? new string(DeviceName.Where(char.IsDigit).ToArray());

    public DisplayInfo Clone()
    {
        return (DisplayInfo)MemberwiseClone();
    }
}
