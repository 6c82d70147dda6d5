namespace DisplayAlign.Services;

/// <summary>
/// The quick-layout dialog's templates; each button's Tag names one, for example "Grid".
/// </summary>
public enum QuickLayoutTemplate
{
    Horizontal,
    Vertical,
    Grid,
    AnchorLeftGrid
}
