namespace DisplayAlign;

/// <summary>
/// Facts about the program itself; for example, Version "1.0.0" is written into each profile.
/// </summary>
public static class AppInfo
{
    public const string Version = "1.0.0";
}
