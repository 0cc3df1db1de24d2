// Stand-in for the Android platform calls that the app makes: an intent that opens a URI, and
// the window's secure flag. Nothing is opened or protected here; each call is recorded.
namespace Android.Net
{
    public sealed class Uri
    {
        private readonly string text;

        private Uri(string text) => this.text = text;

        public static Uri Parse(string text) => new(text);

        public override string ToString() => text;
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; }

        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }

    public class Context
    {
        /// <summary>Every intent started, in order.</summary>
        public List<Intent> StartedActivities { get; } = new();

        public void StartActivity(Intent intent) => StartedActivities.Add(intent);
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        Secure = 0x2000,
    }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
    }
}

namespace Android.App
{
    public class Activity : Android.Content.Context
    {
        public Android.Views.Window Window { get; } = new();
    }

    public static class Application
    {
        /// <summary>The application's context, which the app's activity stands for here.</summary>
        public static Android.Content.Context Context { get; set; } = new Activity();
    }
}
