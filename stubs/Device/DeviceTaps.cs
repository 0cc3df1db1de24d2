// Stand-in for the phone's delivery of MAUI taps: a tap on a view runs its tap gesture
// recognizers, as the platform's touch handling would.
using System.Reflection;

namespace Device
{
    public static class DeviceTaps
    {
        private static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;

        /// <summary>Runs the view's tap recognizers; false when it has none.</summary>
        public static bool Tap(View view)
        {
            var recognizers = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            foreach (var recognizer in recognizers)
                SendTapped.Invoke(recognizer, new object?[] { view, null });
            return recognizers.Count > 0;
        }
    }
}
