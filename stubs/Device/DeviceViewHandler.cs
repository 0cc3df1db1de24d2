// Stand-in for a platform view handler: it connects a view to "the screen" so that the view
// counts as shown (handler-changed hooks run, the page is platform enabled); there is no native
// view behind it.
namespace Device
{
    public class DeviceViewHandler : IViewHandler
    {
        public DeviceViewHandler(IMauiContext? mauiContext = null) => MauiContext = mauiContext;

        public IView? VirtualView { get; private set; }

        IElement? IElementHandler.VirtualView => VirtualView;

        public object? PlatformView => VirtualView;

        public object? ContainerView => null;

        public bool HasContainer { get; set; }

        public IMauiContext? MauiContext { get; private set; }

        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;

        public void SetVirtualView(IElement view) => VirtualView = (IView)view;

        public void UpdateValue(string property)
        {
        }

        public void Invoke(string command, object? args = null)
        {
        }

        public void DisconnectHandler() => VirtualView = null;

        public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;

        public void PlatformArrange(Rect frame)
        {
        }
    }
}
