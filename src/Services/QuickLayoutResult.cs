/*
 * Pairs a read-only display list with a message string, both set once in the constructor and never
 * changed.
 */
using System.Collections.Generic;
using DisplayAlign.Models;

namespace DisplayAlign.Services;

public sealed class QuickLayoutResult
{
    public QuickLayoutResult(IReadOnlyList<DisplayInfo> displays, string message)
    {
        Displays = displays;
        Message = message;
    }

    public IReadOnlyList<DisplayInfo> Displays { get; }
    public string Message { get; }
}
