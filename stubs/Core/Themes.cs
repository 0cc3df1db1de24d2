// Stand-in for the outside core library's theme hook that folder 002 uses: an element that takes
// theme resources is told the theme once, when it asks for its resources.
namespace Syncfusion.Maui.Themes
{
    public interface IThemeElement
    {
        void OnControlThemeChanged(string oldTheme, string newTheme);

        void OnCommonThemeChanged(string oldTheme, string newTheme);
    }

    public static class ThemeElementExtensions
    {
        public const string DefaultTheme = "Default";

        public static void InitializeThemeResources(this IThemeElement element, string controlKey)
        {
            element.OnCommonThemeChanged(string.Empty, DefaultTheme);
            element.OnControlThemeChanged(string.Empty, DefaultTheme);
        }
    }
}
