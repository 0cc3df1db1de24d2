// Stand-in for the outside core library that folder 003 imports: the touch, tap and long-press
// listener interfaces with their event args.
namespace Syncfusion.Maui.Core.Internals
{
    public enum PointerActions
    {
        Pressed,
        Moved,
        Released,
        Cancelled,
    }

    public interface ITouchListener
    {
        void OnTouch(PointerEventArgs e);
    }

    public interface IGestureListener
    {
    }

    public interface ITapGestureListener : IGestureListener
    {
        void OnTap(TapEventArgs e);
    }

    public interface ILongPressGestureListener : IGestureListener
    {
        void OnLongPress(LongPressEventArgs e);
    }

    public class PointerEventArgs : EventArgs
    {
        public PointerEventArgs(PointerActions action, Point touchPoint)
        {
            Action = action;
            TouchPoint = touchPoint;
        }

        public PointerActions Action { get; }

        public Point TouchPoint { get; }
    }

    public class TapEventArgs : EventArgs
    {
        public TapEventArgs(Point tapPoint) => TapPoint = tapPoint;

        public Point TapPoint { get; }
    }

    public class LongPressEventArgs : EventArgs
    {
        public LongPressEventArgs(Point touchPoint) => TouchPoint = touchPoint;

        public Point TouchPoint { get; }
    }
}
