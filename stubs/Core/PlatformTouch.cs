// Stand-in for the platform's touch delivery to the core library's listeners: the view under a
// point gets the call, or the nearest view above it that listens. Points are in the root's
// coordinates and reach the listener in its own.
using Syncfusion.Maui.Core.Internals;

namespace Syncfusion.Maui.Core
{
    public static class PlatformTouch
    {
        public static void Touch(IView root, Point point, PointerActions action)
        {
            if (Find(root, point, v => v.TouchListeners.Count > 0) is (SfView view, Point local))
                foreach (var listener in view.TouchListeners.ToList())
                    listener.OnTouch(new Internals.PointerEventArgs(action, local));
        }

        /// <summary>A press, a release, then the tap.</summary>
        public static void Tap(IView root, Point point)
        {
            Touch(root, point, PointerActions.Pressed);
            Touch(root, point, PointerActions.Released);
            if (Find(root, point, v => v.GestureListeners.OfType<ITapGestureListener>().Any()) is (SfView view, Point local))
                foreach (var listener in view.GestureListeners.OfType<ITapGestureListener>().ToList())
                    listener.OnTap(new TapEventArgs(local));
        }

        public static void LongPress(IView root, Point point)
        {
            if (Find(root, point, v => v.GestureListeners.OfType<ILongPressGestureListener>().Any()) is (SfView view, Point local))
                foreach (var listener in view.GestureListeners.OfType<ILongPressGestureListener>().ToList())
                    listener.OnLongPress(new LongPressEventArgs(local));
        }

        private static (SfView, Point)? Find(IView root, Point point, Func<SfView, bool> listens)
        {
            var path = new List<(IView View, Point Local)>();
            if (!HitTest(root, point, path))
                return null;
            for (int i = path.Count - 1; i >= 0; i--)
                if (path[i].View is SfView view && listens(view))
                    return (view, path[i].Local);
            return null;
        }

        /// <summary>Children are tried last-drawn first and are not clipped to their parent.</summary>
        private static bool HitTest(IView view, Point local, List<(IView, Point)> path)
        {
            if (view.Visibility != Visibility.Visible)
                return false;
            path.Add((view, local));
            if (view is IVisualTreeElement element)
            {
                foreach (var child in element.GetVisualChildren().OfType<IView>().Reverse())
                {
                    if (HitTest(child, new Point(local.X - child.Frame.X, local.Y - child.Frame.Y), path))
                        return true;
                }
            }
            if (local.X >= 0 && local.Y >= 0 && local.X <= view.Frame.Width && local.Y <= view.Frame.Height)
                return true;
            path.RemoveAt(path.Count - 1);
            return false;
        }
    }
}
