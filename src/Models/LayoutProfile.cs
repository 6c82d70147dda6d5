using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DisplayAlign.Models;

/// <summary>
/// A saved layout as written to a JSON profile file; for example, "办公室" with two displays and
/// FormatVersion 1.
/// </summary>
[DataContract]
public sealed class LayoutProfile
{
    [DataMember]
    public int FormatVersion { get; set; } = 1;

    [DataMember]
    public string ApplicationVersion { get; set; } = string.Empty;

    [DataMember]
    public string Name { get; set; } = string.Empty;

    [DataMember]
    public string Notes { get; set; } = string.Empty;

    /// <summary>
    /// Local time with offset, such as 2026-12-16T09:30:00+08:00.
    /// </summary>
    [DataMember]
    public string CreatedAt { get; set; } = string.Empty;

    [DataMember]
    public List<LayoutProfileDisplay> Displays { get; set; } = new List<LayoutProfileDisplay>();
}
