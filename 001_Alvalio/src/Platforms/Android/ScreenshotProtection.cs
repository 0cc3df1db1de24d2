using Android.Views;

namespace Alvalio.Platforms.Android
{
    /// <summary>
    /// Sets or clears the secure flag of the app's Android window, which keeps its content out of
    /// screenshots and the recent-apps view.
    /// </summary>
    public static class ScreenshotProtection
    {
        public static void Enable() => CurrentWindow()?.SetFlags(WindowManagerFlags.Secure, WindowManagerFlags.Secure);

        public static void Disable() => CurrentWindow()?.ClearFlags(WindowManagerFlags.Secure);

        // On Android the handler of the app's window is its activity.
        private static global::Android.Views.Window? CurrentWindow() =>
            (Application.Current?.Windows.FirstOrDefault()?.Handler?.PlatformView as global::Android.App.Activity)?.Window;
    }
}
