namespace Telbevex.Desktop.Themes
{
    // The app's light or dark theme.
    public enum AppTheme { Light, Dark }
}
