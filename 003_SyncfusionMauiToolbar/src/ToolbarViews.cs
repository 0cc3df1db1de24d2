using Syncfusion.Maui.Core;

namespace Syncfusion.Maui.Toolbar
{
	/// <summary>
	/// The view of an item in the bar: it holds the item's own view and draws the selection behind
	/// it.
	/// </summary>
	internal class DefaultToolbarItemView : SfView
	{
		internal DefaultToolbarItemView(SfToolbarItem item)
		{
			this.Item = item;
			this.DrawingOrder = DrawingOrder.BelowContent;
			this.UpdateContent(item.View);
		}

		internal SfToolbarItem Item { get; }

		internal bool IsSelected { get; private set; }

		internal void UpdateContent(View? view)
		{
			this.Children.Clear();
			if (view != null)
			{
				// A view moved here from another item leaves that item's view first.
				(view.Parent as Layout)?.Remove(view);
				this.Add(view);
			}

			this.InvalidateMeasure();
		}

		internal void UpdateSelection()
		{
			this.IsSelected = true;
			this.InvalidateDrawable();
		}

		internal void ClearSelection()
		{
			this.IsSelected = false;
			this.InvalidateDrawable();
		}

		protected override void OnDraw(ICanvas canvas, RectF dirtyRect)
		{
			if (this.IsSelected)
			{
				canvas.FillColor = Color.FromArgb("#1F1C1B1F");
				canvas.FillRoundedRectangle(dirtyRect, 4);
			}
		}
	}

	/// <summary>
	/// A row of the more-items popup: the item's name, and the selection behind it.
	/// </summary>
	internal class MoreItemView : SfView
	{
		private readonly SfToolbarItem item;
		private readonly IToolbar? toolbar;

		internal MoreItemView(SfToolbarItem item, IToolbar? toolbar)
		{
			this.item = item;
			this.toolbar = toolbar;
			this.DrawingOrder = DrawingOrder.AboveContent;
		}

		protected override void OnDraw(ICanvas canvas, RectF dirtyRect)
		{
			if (this.toolbar?.GetPreviousSelectedItem() == this.item)
			{
				canvas.FillColor = Color.FromArgb("#1F1C1B1F");
				canvas.FillRectangle(dirtyRect);
			}

			canvas.FontColor = Colors.Black;
			canvas.DrawString(this.item.Name ?? string.Empty, new RectF(dirtyRect.X + 16, dirtyRect.Y, dirtyRect.Width - 32, dirtyRect.Height), HorizontalAlignment.Left, VerticalAlignment.Center);
		}
	}

	/// <summary>
	/// A line one unit thick: upright in a horizontal bar, flat in the popup.
	/// </summary>
	internal class SeparatorView : SfView
	{
		private readonly IToolbar? toolbar;
		private readonly bool isVertical;

		internal SeparatorView(SeparatorToolbarItem item, IToolbar? toolbar, bool isVertical)
		{
			this.toolbar = toolbar;
			this.isVertical = isVertical;
			this.DrawingOrder = DrawingOrder.AboveContent;
			item.DefaultView = this;
		}

		protected override Size MeasureContent(double widthConstraint, double heightConstraint)
		{
			return this.isVertical ? new Size(1, double.IsFinite(heightConstraint) ? heightConstraint : 0) : new Size(double.IsFinite(widthConstraint) ? widthConstraint : 0, 1);
		}

		protected override void OnDraw(ICanvas canvas, RectF dirtyRect)
		{
			canvas.FillColor = (this.toolbar as SfToolbar)?.ButtonSeparatorColor ?? Colors.Gray;
			canvas.FillRectangle(dirtyRect);
		}
	}

	/// <summary>
	/// An icon button of the toolbar itself, such as the back icon or the more button; a tap runs
	/// the semantics click of its icon.
	/// </summary>
	internal class ToolbarIconButton : SfIconButton
	{
		internal ToolbarIconButton(SfIconView content, string name, SfToolbar toolbar, bool isToolbarButton, bool showRipple, bool isCircle)
			: base(content)
		{
		}
	}
}
