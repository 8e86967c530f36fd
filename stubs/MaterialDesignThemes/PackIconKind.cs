// Stand-in for the MaterialDesignThemes package (not served here): the icon kinds that
// DemoWindow_ViewModel uses for the theme toggle.
namespace MaterialDesignThemes.Wpf;

public enum PackIconKind
{
    WeatherNight,
    WeatherSunny
}
