/*
 * Holds one display of a saved layout profile; only the [DataMember] properties are serialized,
 * and the string properties start empty rather than null.
 */
using System.Runtime.Serialization;

namespace DisplayAlign.Models;

/// <summary>
/// One display of a saved layout; for example, \\.\DISPLAY1 at (0, 0) sized 1920×1080, primary.
/// </summary>
[DataContract]
public sealed class LayoutProfileDisplay
{
    [DataMember]
    public string DeviceName { get; set; } = string.Empty;

    [DataMember]
    public string MonitorId { get; set; } = string.Empty;

    [DataMember]
    public string FriendlyName { get; set; } = string.Empty;

    /// <summary>
    /// The property is nullable because a display may carry no Windows number; the profile tests
    /// save one display without a number.
    /// </summary>
    [DataMember]
    public int? WindowsNumber { get; set; }

    [DataMember]
    public int X { get; set; }

    [DataMember]
    public int Y { get; set; }

    /// <summary>
    /// Load refuses a profile that contains a zero width.
    /// </summary>
    [DataMember]
    public int Width { get; set; }

    [DataMember]
    public int Height { get; set; }

    /// <summary>
    /// Load requires exactly one display in a profile to have this flag set.
    /// </summary>
    [DataMember]
    public bool IsPrimary { get; set; }
}
