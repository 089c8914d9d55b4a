/*
 * Reports the system theme as Light or Dark, and Light is zero, the default.
 */
namespace Allavex.Framework.Core.Platforms
{
    public enum ThemeMode
    {
        Light,
        Dark,
    }
    
    public interface GP_IThemeProvider
    {
        ThemeMode Func_GetSystemThemeMode();
    }
}
