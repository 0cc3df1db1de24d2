/*
 * Builds the more-items popup content as a vertical stack of 40-unit item rows and 1-unit
 * separator lines, and passes tap, long-press and touch input on it back to the owning toolbar.
 * AddChildren creates a view for each entry in the toolbar's more-items list and records each
 * item's row in a map, and hit testing walks that map to find the item under a point.
 * UpdateMoreItemLayout rebuilds children and map together whenever the list changes. A tap moves
 * the selection, redraws the affected rows and closes the popup.
 */
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Internals;

namespace Syncfusion.Maui.Toolbar
{
	/// <summary>
	/// Represents the more items container layout with measure and arrange.
	/// </summary>
	internal class MoreItemsLayout : SfView, ITapGestureListener, ITouchListener, ILongPressGestureListener
	{
		#region Fields

		private List<BaseToolbarItem>? moreItems;
		private readonly IToolbar? toolbar;
		/// <summary>
		/// Only SfToolbarItem rows are stored here, so separators can never be returned by hit
		/// testing.
		/// </summary>
		private Dictionary<SfToolbarItem, MoreItemView>? itemViewMap;
		private Size availableSize;
		#endregion

		#region Constructor
		internal MoreItemsLayout(IToolbar toolbar)
		{
			this.toolbar = toolbar;
			this.moreItems = toolbar.MoreItems;
			this.itemViewMap = new Dictionary<SfToolbarItem, MoreItemView>();
			this.AddTouchListener(this);
			this.AddGestureListener(this);
			this.AddChildren();
			this.DrawingOrder = DrawingOrder.AboveContent;
		}

		#endregion


		#region Event

		void ILongPressGestureListener.OnLongPress(LongPressEventArgs e)
		{
			// The long-press event is raised only over an item row, but the popup closes either
			// way.
			if (this.GetSelectedMoreItem(e.TouchPoint) is SfToolbarItem toolbarItem)
			{
				this.toolbar?.InvokeLongPressEvent(toolbarItem);
			}

			this.toolbar?.HideMoreItemPopup();
		}

		void ITapGestureListener.OnTap(TapEventArgs e)
		{
			var toolbarItem = this.GetSelectedMoreItem(e.TapPoint);
			this.OnMoreItemClicked(toolbarItem);
		}

		void ITouchListener.OnTouch(Syncfusion.Maui.Core.Internals.PointerEventArgs e)
		{
			var toolbarItem = this.GetSelectedMoreItem(e.TouchPoint);
			// Touch events are forwarded even over a separator or empty space, with a null item.
			this.toolbar?.InvokeTouchEvent(toolbarItem, e.Action);
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Updates layout for more items container.
		/// </summary>
		internal void UpdateMoreItemLayout(List<BaseToolbarItem>? moreItems)
		{
			this.moreItems = moreItems;
			// The map is cleared along with the children so hit testing cannot match views that
			// were removed.
			this.Children.Clear();
			this.itemViewMap?.Clear();
			this.AddChildren();
			this.InvalidateMeasure();
		}

		/// <summary>
		/// Redraws the selected item and previously selected more item views.
		/// </summary>
		internal void UpdateMoreItemView(SfToolbarItem item, SfToolbarItem? previousItem)
		{
			if (this.itemViewMap == null)
			{
				return;
			}

			if (item != null)
			{
				if (this.itemViewMap.TryGetValue(item, out MoreItemView? view))
				{
					view?.InvalidateDrawable();
				}
			}

			if (previousItem != null)
			{
				if (this.itemViewMap.TryGetValue(previousItem, out MoreItemView? previousView))
				{
					previousView?.InvalidateDrawable();
				}
			}
		}

		#endregion

		#region Override Methods

		protected override Size ArrangeContent(Rect bounds)
		{
			double x = bounds.X;
			double y = bounds.Y;
			double width = bounds.Width;
			double height = bounds.Height;
			double itemHeight = 40;
			const double separatorMargin = 10;

			foreach (var child in this.Children)
			{
				if (child is MoreItemView layout)
				{
					// Children are stacked in list order from the top: a row, a separator and a
					// row land at y offsets 0, 40 and 41.
					var rect = new Rect(x, y, width, itemHeight);
					layout.Arrange(rect);
					y += itemHeight;
				}

				if (child is SeparatorView separator)
				{
					// Separators are inset by 10 on each side, so a 200-wide layout draws a
					// 180-wide line starting at x + 10.
					var rect = new Rect(x + separatorMargin, y, width - (separatorMargin * 2), 1);
					separator.Arrange(rect);
					y += 1;
				}
			}

			return bounds.Size;
		}

		protected override Size MeasureContent(double widthConstraint, double heightConstraint)
		{
			if (this.moreItems == null)
			{
				return new Size();
			}

			// An unbounded width falls back to the popup's width so rows still get a finite width.
			double availableWidth = double.IsFinite(widthConstraint) ? widthConstraint : SfToolbar.MoreItemsPopupWidth;
			double totalHeight = 0;
			double availableItemHeight = 40;
			const double separatorMargin = 10;

			foreach (var child in this.Children)
			{
				if (child is MoreItemView)
				{
					// Each row is measured at a fixed height of 40, whatever heightConstraint
					// allows.
					child.Measure(availableWidth, availableItemHeight);
					totalHeight += availableItemHeight;
				}
				else if (child is SeparatorView)
				{
					child.Measure(availableWidth - (separatorMargin * 2), 1);
					totalHeight += 1;
				}
			}

			// The stored height is capped at 300 (ten rows give 400, stored as 300), while the
			// full 400 is returned.
			this.availableSize = new Size(availableWidth, Math.Min(totalHeight, 300));
			return new Size(availableWidth, totalHeight);
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Adds the children of more items.
		/// </summary>
		private void AddChildren()
		{
			if (this.moreItems == null)
			{
				return;
			}

			foreach (var item in this.moreItems)
			{
				if (item is SfToolbarItem toolbarItem)
				{
					var itemView = new MoreItemView(toolbarItem, this.toolbar);
					// If the same item appears twice, the map keeps only the last view, although
					// both views are added as children.
					this.itemViewMap![toolbarItem] = itemView;
					toolbarItem.MoreItemView = itemView;
					this.Add(itemView);
				}
				else if (item is SeparatorToolbarItem separator)
				{
					var itemView = new SeparatorView(separator, this.toolbar, false);
					this.Add(itemView);
				}
			}
		}

		/// <summary>
		/// Gets the more item existing in selected point.
		/// </summary>
		/// <param name="selectedPoint">The point to test.</param>
		/// <returns>The item whose view contains the point, or null.</returns>
		private SfToolbarItem? GetSelectedMoreItem(Point selectedPoint)
		{
			if (this.itemViewMap != null)
			{
				foreach (var item in this.itemViewMap)
				{
					var view = item.Value;

					// The first row whose arranged bounds contain the point wins; before
					// ArrangeContent runs, the bounds may not match the rows.
					if (view.Bounds.Contains(selectedPoint))
					{
						return item.Key;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Processes the selection of the toolbar item.
		/// </summary>
		/// <param name="toolbarItem">The tapped item.</param>
		private void OnMoreItemClicked(SfToolbarItem? toolbarItem)
		{
			if (toolbarItem != null)
			{
                // The old selection is read before the tapped event so handlers receive it, and it
                // is replaced only at the end by UpdatePreviousSelectedItem.
                SfToolbarItem? previousSelectedItem = this.toolbar!.GetPreviousSelectedItem();
                this.toolbar!.InvokeTappedEvent(toolbarItem, previousSelectedItem);

                (previousSelectedItem?.DefaultView as DefaultToolbarItemView)?.ClearSelection();

                (toolbarItem.DefaultView as DefaultToolbarItemView)?.UpdateSelection();
				this.UpdateMoreItemView(toolbarItem, previousSelectedItem);
				this.toolbar!.UpdatePreviousSelectedItem(toolbarItem);
			}

			// The popup is hidden even when the tap hit no item.
			this.toolbar?.HideMoreItemPopup();
		}

		#endregion
	}
}
