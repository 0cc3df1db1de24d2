// Stand-in for a platform handler of a view or a window: it connects the element to "the screen"
// so that it counts as shown (handler-changed hooks run); there is no native view behind it, only
// the platform object the phone gives (a window's activity).
namespace Device
{
    public class DeviceViewHandler : IViewHandler
    {
        private IElement? element;

        public DeviceViewHandler(IMauiContext? mauiContext = null, object? platformView = null)
        {
            MauiContext = mauiContext;
            PlatformView = platformView;
        }

        public IView? VirtualView => element as IView;

        IElement? IElementHandler.VirtualView => element;

        public object? PlatformView { get; }

        public object? ContainerView => null;

        public bool HasContainer { get; set; }

        public IMauiContext? MauiContext { get; private set; }

        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;

        public void SetVirtualView(IElement view) => element = view;

        public void UpdateValue(string property)
        {
        }

        public void Invoke(string command, object? args = null)
        {
        }

        public void DisconnectHandler() => element = null;

        public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;

        public void PlatformArrange(Rect frame)
        {
        }
    }
}
