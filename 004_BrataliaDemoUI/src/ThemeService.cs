/*
 * Holds an application-wide dark or light flag in static state. When the flag changes, it replaces
 * three brushes in the application resources and then raises ThemeChanged with the new value.
 * ToggleTheme, SetDarkMode and Initialize all go through the IsDarkMode setter, which does nothing
 * when the value is unchanged.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Bratalia.Demo.UI;

/// <summary>
/// Service to manage application theme (Dark/Light mode)
/// </summary>
public class ThemeService
{
    private static bool _isDarkMode;

    public static event EventHandler<bool>? ThemeChanged;

    public static bool IsDarkMode
    {
        get => _isDarkMode;
        private set
        {
            // Setting the same value rewrites no resources and raises no event, so calling
            // SetDarkMode(true) twice fires ThemeChanged once.
            if (_isDarkMode != value)
            {
                _isDarkMode = value;
                UpdateThemeResources();
                // The sender is null because the event is static, and handlers get the new
                // dark-mode bool as the argument.
                ThemeChanged?.Invoke(null, value);
            }
        }
    }

    public static void ToggleTheme()
    {
        IsDarkMode = !IsDarkMode;
    }

    public static void SetDarkMode(bool isDark)
    {
        IsDarkMode = isDark;
    }

    private static void UpdateThemeResources()
    {
        var app = Application.Current;
        // Without an application or its resources, the flag still changes and the event still
        // fires, but no brushes are replaced.
        if (app?.Resources == null) return;

        if (_isDarkMode)
        {
            // Dark Mode Colors
            var darkBackground = new SolidColorBrush(Color.FromRgb(0x2F, 0x2F, 0x2F));
            // Frozen brushes are immutable, so they can be shared across threads and skip change
            // tracking.
            darkBackground.Freeze();
            // Replacing the entry by key updates only elements that refer to it as a
            // DynamicResource; StaticResource lookups keep the old brush.
            app.Resources["AppBackgroundBrush"] = darkBackground;
            
            var darkCardBackground = new SolidColorBrush(Color.FromRgb(0x42, 0x42, 0x42));
            darkCardBackground.Freeze();
            app.Resources["CardBackgroundBrush"] = darkCardBackground;
            
            var darkTextBrush = new SolidColorBrush(Colors.White);
            darkTextBrush.Freeze();
            app.Resources["PrimaryTextBrush"] = darkTextBrush;
        }
        else
        {
            // Light Mode Colors (Original)
            var lightBackground = new SolidColorBrush(Color.FromRgb(247, 246, 244));
            lightBackground.Freeze();
            app.Resources["AppBackgroundBrush"] = lightBackground;
            
            var lightCardBackground = new SolidColorBrush(Colors.White);
            lightCardBackground.Freeze();
            app.Resources["CardBackgroundBrush"] = lightCardBackground;
            
            var lightTextBrush = new SolidColorBrush(Colors.Black);
            lightTextBrush.Freeze();
            app.Resources["PrimaryTextBrush"] = lightTextBrush;
        }
    }

    /// <summary>
    /// Initialize with dark mode off (light mode on)
    /// </summary>
    public static void Initialize()
    {
        SetDarkMode(false);
    }
}
