// Stand-in for the outside core library that folder 003 imports: the font icons, the icon view,
// the icon button and the semantics node that carries a view's accessible click.
namespace Syncfusion.Maui.Core
{
    public enum SfIcon
    {
        ArrowLeft,
        ArrowDown,
        More,
    }

    /// <summary>What a screen reader reads for a view, and what its activation does.</summary>
    public class SemanticsNode
    {
        public int Id { get; set; }

        public string? Text { get; set; }

        public bool IsTouchEnabled { get; set; }

        public Action<SemanticsNode>? OnClick { get; set; }
    }

    /// <summary>A view that draws one font icon in its colour.</summary>
    public class SfIconView : SfView
    {
        public SfIconView(SfIcon icon, Graphics.Internals.ITextElement textStyle, string text, Color iconColor, Color selectionColor, bool showSelection, bool isSelected, ImageSource? imageSource, bool isTextVisible, SemanticsNode? semanticsNode)
        {
            Icon = icon;
            TextStyle = textStyle;
            IconColor = iconColor;
            SemanticsNode = semanticsNode;
            DrawingOrder = DrawingOrder.AboveContent;
        }

        public SfIcon Icon { get; }

        public Graphics.Internals.ITextElement TextStyle { get; }

        public Color IconColor { get; set; }

        public SemanticsNode? SemanticsNode { get; }

        public double SelectionCornerRadius { get; set; }

        protected override void OnDraw(ICanvas canvas, RectF dirtyRect)
        {
            canvas.FontColor = IconColor;
            canvas.FontSize = (float)TextStyle.FontSize;
            canvas.DrawString(Icon.ToString(), dirtyRect, HorizontalAlignment.Center, VerticalAlignment.Center);
        }
    }

    /// <summary>A button made of an icon view: a tap runs the icon's semantics click.</summary>
    public class SfIconButton : SfView, Internals.ITapGestureListener
    {
        public SfIconButton(SfIconView iconView)
        {
            IconView = iconView;
            Add(iconView);
            AddGestureListener(this);
        }

        public SfIconView IconView { get; }

        public void UpdateIconColor(Color color)
        {
            IconView.IconColor = color;
            IconView.InvalidateDrawable();
        }

        void Internals.ITapGestureListener.OnTap(Internals.TapEventArgs e) => IconView.SemanticsNode?.OnClick?.Invoke(IconView.SemanticsNode);
    }
}

namespace Syncfusion.Maui.Graphics.Internals
{
    public interface ITextElement
    {
        Color TextColor { get; set; }

        double FontSize { get; set; }
    }

    public class TextStyle : ITextElement
    {
        public Color TextColor { get; set; } = Colors.Black;

        public double FontSize { get; set; } = 14;
    }
}
