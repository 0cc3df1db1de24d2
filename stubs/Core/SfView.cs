// Stand-in for the outside core library that folder 003 imports: the view base that holds,
// measures, arranges and draws its children, and keeps its touch and gesture listeners.
using Microsoft.Maui.Layouts;
using Syncfusion.Maui.Core.Internals;

namespace Syncfusion.Maui.Core
{
    /// <summary>The order in which a view's own drawing stands to its children.</summary>
    public enum DrawingOrder
    {
        NoDraw,
        AboveContent,
        BelowContent,
    }

    /// <summary>
    /// A layout whose subclass measures and arranges its children itself (MeasureContent,
    /// ArrangeContent) and draws on a canvas (OnDraw). No renderer stands behind it: Draw runs
    /// OnDraw on the canvas it is given.
    /// </summary>
    public abstract class SfView : Layout, IDrawable
    {
        internal readonly List<ITouchListener> TouchListeners = new();
        internal readonly List<IGestureListener> GestureListeners = new();

        public DrawingOrder DrawingOrder { get; set; } = DrawingOrder.NoDraw;

        public void AddTouchListener(ITouchListener listener) => TouchListeners.Add(listener);

        public void AddGestureListener(IGestureListener listener) => GestureListeners.Add(listener);

        /// <summary>No renderer stands behind the view: a redraw happens when Draw is called.</summary>
        public void InvalidateDrawable()
        {
        }

        /// <summary>Draws the view's own part on the canvas, as the platform would.</summary>
        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            if (DrawingOrder != DrawingOrder.NoDraw)
                OnDraw(canvas, dirtyRect);
        }

        protected virtual void OnDraw(ICanvas canvas, RectF dirtyRect)
        {
        }

        protected virtual Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            double width = 0, height = 0;
            foreach (var child in Children)
            {
                var size = child.Measure(widthConstraint, heightConstraint);
                width = Math.Max(width, size.Width);
                height = Math.Max(height, size.Height);
            }
            return new Size(width, height);
        }

        protected virtual Size ArrangeContent(Rect bounds)
        {
            foreach (var child in Children)
                child.Arrange(bounds);
            return bounds.Size;
        }

        protected override ILayoutManager CreateLayoutManager() => new ContentLayoutManager(this);

        /// <summary>Measures with the view's own requests in force, as a platform view would.</summary>
        protected override Size MeasureOverride(double widthConstraint, double heightConstraint)
        {
            var size = MeasureContent(WidthRequest >= 0 ? WidthRequest : widthConstraint, HeightRequest >= 0 ? HeightRequest : heightConstraint);
            size = new Size(WidthRequest >= 0 ? WidthRequest : size.Width, HeightRequest >= 0 ? HeightRequest : size.Height);
            DesiredSize = size;
            return size;
        }

        protected override Size ArrangeOverride(Rect bounds)
        {
            Frame = bounds;
            ArrangeContent(new Rect(0, 0, bounds.Width, bounds.Height));
            return bounds.Size;
        }

        private sealed class ContentLayoutManager : ILayoutManager
        {
            private readonly SfView view;

            public ContentLayoutManager(SfView view) => this.view = view;

            public Size Measure(double widthConstraint, double heightConstraint) => view.MeasureContent(widthConstraint, heightConstraint);

            public Size ArrangeChildren(Rect bounds) => view.ArrangeContent(bounds);
        }
    }
}
