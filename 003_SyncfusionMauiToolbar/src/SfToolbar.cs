/*
 * Lays toolbar items along a horizontal or vertical bar, moves the items that do not fit into an
 * on-demand popup, and turns taps and touches into item events. Changes to Items create or drop
 * item views in OnItemsChanged and ask for a new measure. ArrangeContent then decides which items
 * fit, records the overflow in MoreItems, adds or removes the more button, and places items by
 * alignment. Taps are hit-tested against the arranged frames, and the selected item is held in
 * selectedItem, which the popup rows read to draw their selection.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Internals;

namespace Syncfusion.Maui.Toolbar
{
	/// <summary>
	/// A bar of items laid out by their alignment along its orientation. Items that do not fit go to
	/// the more-items popup, which a more button at the end opens.
	/// </summary>
	public class SfToolbar : SfView, IToolbar, ITapGestureListener, ITouchListener
	{
		#region Fields

		/// <summary>
		/// Room that the back icon takes at the start: the button and the divider at 56.
		/// </summary>
		private const double BackIconExtent = 57;
		/// <summary>
		/// This is both the fallback length of a view that measures nothing and the room kept at
		/// the end for the more button when items overflow.
		/// </summary>
		private const double DefaultItemExtent = 48;
		/// <summary>
		/// The popup is always measured and arranged at this width, whatever the bar's size.
		/// </summary>
		internal const double MoreItemsPopupWidth = 188;

		private View? backIcon;
		/// <summary>
		/// The more button exists only while some item overflows, and the popup only while it is
		/// open.
		/// </summary>
		private ToolbarIconButton? moreButton;
		private MoreItemsLayout? moreItemsPopup;
		/// <summary>
		/// The last tapped item, which is used as the previous item of the next tap.
		/// </summary>
		private SfToolbarItem? selectedItem;

		#endregion

		#region Constructor

		public SfToolbar()
		{
			// The handler runs on every change, so items added at any time get views.
			this.Items = new ObservableCollection<BaseToolbarItem>();
			this.Items.CollectionChanged += this.OnItemsChanged;
			this.AddTouchListener(this);
			this.AddGestureListener(this);
		}

		#endregion

		#region Events

		public event EventHandler<ToolbarTappedEventArgs>? Tapped;

		public event EventHandler<ToolbarItemTouchInteractionEventArgs>? ItemTouchInteraction;

		public event EventHandler<ToolbarItemLongPressedEventArgs>? ItemLongPressed;

		#endregion

		#region Properties

		public static readonly BindableProperty OrientationProperty =
			BindableProperty.Create(nameof(Orientation), typeof(ToolbarOrientation), typeof(SfToolbar), ToolbarOrientation.Horizontal, propertyChanged: (b, o, n) => ((SfToolbar)b).InvalidateMeasure());

		public ToolbarOrientation Orientation
		{
			get => (ToolbarOrientation)this.GetValue(OrientationProperty);
			set => this.SetValue(OrientationProperty, value);
		}

		public ObservableCollection<BaseToolbarItem> Items { get; }

		/// <summary>
		/// The view at the start of the bar, before the items.
		/// </summary>
		public View? BackIcon
		{
			get => this.backIcon;
			set
			{
				// The old icon is removed first, so that setting the icon again does not leave two
				// icons on the bar.
				if (this.backIcon != null)
				{
					this.Remove(this.backIcon);
				}

				this.backIcon = value;
				if (value != null)
				{
					// The icon is inserted as the first child, ahead of the item views.
					this.Insert(0, value);
				}

				this.InvalidateMeasure();
			}
		}

		public Color ButtonSeparatorColor { get; set; } = Color.FromArgb("#CAC4D0");

		/// <summary>
		/// The items that did not fit at the last layout, in their order; null when all fit.
		/// </summary>
		public List<BaseToolbarItem>? MoreItems { get; private set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Stops listening to the items and lets the selection and the more items go.
		/// </summary>
		public void Dispose()
		{
			// After this, changes to Items no longer create or remove views.
			this.Items.CollectionChanged -= this.OnItemsChanged;
			this.HideMoreItemPopup();
			this.MoreItems = null;
			this.selectedItem = null;
		}

		#endregion

		#region IToolbar

		void IToolbar.InvokeTappedEvent(SfToolbarItem toolbarItem, SfToolbarItem? previousToolbarItem)
		{
			this.Tapped?.Invoke(this, new ToolbarTappedEventArgs(toolbarItem, previousToolbarItem));
		}

		void IToolbar.InvokeTouchEvent(SfToolbarItem? toolbarItem, PointerActions action)
		{
			// Enum.Parse maps the action by name, so each core action that reaches this call needs
			// a same-named ToolbarItemPointerActions member, or it throws an ArgumentException.
			this.ItemTouchInteraction?.Invoke(this, new ToolbarItemTouchInteractionEventArgs(toolbarItem, Enum.Parse<ToolbarItemPointerActions>(action.ToString())));
		}

		void IToolbar.InvokeLongPressEvent(SfToolbarItem toolbarItem)
		{
			this.ItemLongPressed?.Invoke(this, new ToolbarItemLongPressedEventArgs(toolbarItem));
		}

		SfToolbarItem? IToolbar.GetPreviousSelectedItem() => this.selectedItem;

		void IToolbar.UpdatePreviousSelectedItem(SfToolbarItem toolbarItem) => this.selectedItem = toolbarItem;

		public void HideMoreItemPopup()
		{
			if (this.moreItemsPopup != null)
			{
				this.Remove(this.moreItemsPopup);
				this.moreItemsPopup = null;
			}
		}

		#endregion

		#region Listeners

		void ITapGestureListener.OnTap(TapEventArgs e)
		{
			// Only SfToolbarItems are hit-tested, so taps on separators, on empty space or on the
			// more button raise no Tapped event.
			if (this.GetItemAt(e.TapPoint) is not SfToolbarItem toolbarItem)
			{
				return;
			}

			IToolbar toolbar = this;
			SfToolbarItem? previousItem = toolbar.GetPreviousSelectedItem();
			// The event fires before the selection moves, so handlers still see the previous item
			// as PreviousToolbarItem. The first tap passes null.
			toolbar.InvokeTappedEvent(toolbarItem, previousItem);
			(previousItem?.DefaultView as DefaultToolbarItemView)?.ClearSelection();
			(toolbarItem.DefaultView as DefaultToolbarItemView)?.UpdateSelection();
			toolbar.UpdatePreviousSelectedItem(toolbarItem);
		}

		void ITouchListener.OnTouch(Syncfusion.Maui.Core.Internals.PointerEventArgs e)
		{
			((IToolbar)this).InvokeTouchEvent(this.GetItemAt(e.TouchPoint), e.Action);
		}

		#endregion

		#region Layout

		protected override Size MeasureContent(double widthConstraint, double heightConstraint)
		{
			bool isHorizontal = this.Orientation == ToolbarOrientation.Horizontal;
			double cross = 0;
			foreach (var child in this.Children)
			{
				if (child == this.moreItemsPopup)
				{
					continue;
				}

				// Children are measured without bound along the bar, and their cross size gives
				// the bar's thickness.
				var size = child.Measure(isHorizontal ? double.PositiveInfinity : widthConstraint, isHorizontal ? heightConstraint : double.PositiveInfinity);
				cross = Math.Max(cross, isHorizontal ? size.Height : size.Width);
			}

			this.moreItemsPopup?.Measure(MoreItemsPopupWidth, double.PositiveInfinity);
			double width = double.IsFinite(widthConstraint) ? widthConstraint : 0;
			double height = double.IsFinite(heightConstraint) ? heightConstraint : 0;
			// For example, a horizontal bar with a width constraint of 360, an unbounded height,
			// and children 40 and 48 high returns a size of 360 by 48. Unbounded constraints count
			// as 0.
			return isHorizontal ? new Size(width, Math.Max(height, cross)) : new Size(Math.Max(width, cross), height);
		}

		/// <summary>
		/// Lays the back icon first, then the items that fit by alignment: Start and Left from the
		/// start, End and Right up to the end, Center in the middle of the room left. When they do
		/// not all fit, the rest go to MoreItems in their order and the more button takes the end.
		/// </summary>
		protected override Size ArrangeContent(Rect bounds)
		{
			bool isHorizontal = this.Orientation == ToolbarOrientation.Horizontal;
			double main = isHorizontal ? bounds.Width : bounds.Height;
			double cross = isHorizontal ? bounds.Height : bounds.Width;
			double start = 0;

			if (this.backIcon != null)
			{
				this.ArrangeAt(this.backIcon, 8, this.Extent(this.backIcon, isHorizontal, cross), cross, isHorizontal);
				// The room at the start is fixed at 57, whatever size the icon measures.
				start = BackIconExtent;
			}

			var views = this.Items.Where(item => item.DefaultView != null).ToList();
			double total = views.Sum(item => this.Extent(item.DefaultView!, isHorizontal, cross));
			var shown = new List<BaseToolbarItem>();
			List<BaseToolbarItem>? moreItems = null;
			double end = main;

			// For example, with a width of 360, the back icon and four items of 100: 57 + 400 >
			// 360, so end = 312. The first two items fit, at 157 and 257, and the third would
			// reach 357. From then on every item overflows, even a smaller one, so MoreItems keeps
			// the original order.
			if (start + total > main)
			{
				end = main - DefaultItemExtent;
				double used = start;
				foreach (var item in views)
				{
					double extent = this.Extent(item.DefaultView!, isHorizontal, cross);
					if (moreItems == null && used + extent <= end)
					{
						shown.Add(item);
						used += extent;
					}
					else
					{
						(moreItems ??= new List<BaseToolbarItem>()).Add(item);
						// An overflow view gets a zero frame, which GetItemAt skips, so hidden
						// items cannot be tapped.
						item.DefaultView!.Arrange(Rect.Zero);
					}
				}
			}
			else
			{
				shown = views;
			}

			this.UpdateMoreItems(moreItems);
			if (this.moreButton != null)
			{
				this.ArrangeAt(this.moreButton, end, this.Extent(this.moreButton, isHorizontal, cross), cross, isHorizontal);
			}

			var startItems = shown.Where(item => item.Alignment is ToolbarItemAlignment.Start or ToolbarItemAlignment.Left).ToList();
			var endItems = shown.Where(item => item.Alignment is ToolbarItemAlignment.End or ToolbarItemAlignment.Right).ToList();
			var centerItems = shown.Where(item => item.Alignment == ToolbarItemAlignment.Center).ToList();

			double position = start;
			foreach (var item in startItems)
			{
				position += this.ArrangeAt(item.DefaultView!, position, this.Extent(item.DefaultView!, isHorizontal, cross), cross, isHorizontal);
			}

			double startEnd = position;
			// End items are packed so that the last one ends at end, just before the more button
			// when it is shown.
			position = end - endItems.Sum(item => this.Extent(item.DefaultView!, isHorizontal, cross));
			double endStart = position;
			foreach (var item in endItems)
			{
				position += this.ArrangeAt(item.DefaultView!, position, this.Extent(item.DefaultView!, isHorizontal, cross), cross, isHorizontal);
			}

			double centerTotal = centerItems.Sum(item => this.Extent(item.DefaultView!, isHorizontal, cross));
			// Center items are centred in the gap between the start and end groups. For example,
			// with startEnd 157, endStart 312 and a total of 55, they start at 157 + 50 = 207. If
			// the gap is too small, they start right after the start group.
			position = startEnd + Math.Max(0, (endStart - startEnd - centerTotal) / 2);
			foreach (var item in centerItems)
			{
				position += this.ArrangeAt(item.DefaultView!, position, this.Extent(item.DefaultView!, isHorizontal, cross), cross, isHorizontal);
			}

			if (this.moreItemsPopup != null)
			{
				// The popup is at most 300 tall. In a horizontal bar it sits just below the bar at
				// the right edge, and in a vertical bar it sits beside the bar, ending at end.
				double popupHeight = Math.Min(this.moreItemsPopup.DesiredSize.Height, 300);
				this.moreItemsPopup.Arrange(isHorizontal
					? new Rect(Math.Max(0, main - MoreItemsPopupWidth), cross, MoreItemsPopupWidth, popupHeight)
					: new Rect(cross, Math.Max(0, end - popupHeight), MoreItemsPopupWidth, popupHeight));
			}

			return bounds.Size;
		}

		#endregion

		#region Private Methods

		private void OnItemsChanged(object? sender, NotifyCollectionChangedEventArgs e)
		{
			foreach (var item in this.Items)
			{
				if (item.DefaultView == null || !this.Contains(item.DefaultView))
				{
					// A view is created for each item that has none or whose view is not a child
					// here. In a horizontal bar a separator is made upright.
					item.DefaultView = item is SfToolbarItem toolbarItem
						? new DefaultToolbarItemView(toolbarItem)
						: new SeparatorView((SeparatorToolbarItem)item, this, this.Orientation == ToolbarOrientation.Horizontal);
					this.Add(item.DefaultView);
				}
			}

			foreach (var view in this.Children.OfType<View>().ToList())
			{
				// Item views no longer owned by any item are removed, while the back icon, the
				// more button and the popup are of other types and stay.
				if ((view is DefaultToolbarItemView || view is SeparatorView) && !this.Items.Any(item => item.DefaultView == view))
				{
					this.Remove(view);
				}
			}

			// The selection is dropped only on a Reset that left the selected item out of Items.
			if (e.Action == NotifyCollectionChangedAction.Reset && this.selectedItem != null && !this.Items.Contains(this.selectedItem))
			{
				this.selectedItem = null;
			}

			this.InvalidateMeasure();
		}

		private void UpdateMoreItems(List<BaseToolbarItem>? moreItems)
		{
			this.MoreItems = moreItems;
			// The more button is created on the first overflow and removed, together with any open
			// popup, once every item fits again.
			if (moreItems != null && this.moreButton == null)
			{
				var semantics = new SemanticsNode()
				{
					Text = "More",
					IsTouchEnabled = true,
					OnClick = node => this.ShowMoreItemPopup(),
				};
				var content = new SfIconView(SfIcon.More, new Syncfusion.Maui.Graphics.Internals.TextStyle() { FontSize = 24 }, string.Empty, Colors.Black, Colors.Black, false, false, null, false, semantics);
				this.moreButton = new ToolbarIconButton(content, "MoreButton", this, true, true, true) { WidthRequest = 40, HeightRequest = 40 };
				this.Add(this.moreButton);
			}
			else if (moreItems == null && this.moreButton != null)
			{
				this.Remove(this.moreButton);
				this.moreButton = null;
				this.HideMoreItemPopup();
			}

			// An open popup is refreshed with the current overflow list after each arrange.
			this.moreItemsPopup?.UpdateMoreItemLayout(moreItems);
		}

		private void ShowMoreItemPopup()
		{
			// A popup that is already open is kept, so a repeated click only asks for a new
			// layout.
			if (this.moreItemsPopup == null)
			{
				this.moreItemsPopup = new MoreItemsLayout(this);
				this.Add(this.moreItemsPopup);
			}

			this.InvalidateMeasure();
		}

		/// <summary>
		/// A view's length along the bar: what it measures, or the default 48 when it measures nothing.
		/// </summary>
		private double Extent(IView view, bool isHorizontal, double cross)
		{
			var size = view.Measure(isHorizontal ? double.PositiveInfinity : cross, isHorizontal ? cross : double.PositiveInfinity);
			double extent = isHorizontal ? size.Width : size.Height;
			// For example, a view that measures 0 wide in a horizontal bar counts as 48 wide.
			return extent > 0 ? extent : DefaultItemExtent;
		}

		/// <summary>
		/// Arranges the view at a place along the bar, centred across it, and returns its length.
		/// </summary>
		private double ArrangeAt(IView view, double position, double extent, double cross, bool isHorizontal)
		{
			double size = isHorizontal ? view.DesiredSize.Height : view.DesiredSize.Width;
			// A desired cross size that is zero or too large is replaced by the full cross size.
			// For example, a cross of 56 and a view 40 high give an offset of 8.
			size = size > 0 && size < cross ? size : cross;
			double offset = (cross - size) / 2;
			view.Arrange(isHorizontal ? new Rect(position, offset, extent, size) : new Rect(offset, position, size, extent));
			return extent;
		}

		private SfToolbarItem? GetItemAt(Point point)
		{
			// The first match in Items order wins. A zero-width frame means the item overflowed or
			// has not been arranged yet.
			return this.Items.OfType<SfToolbarItem>().FirstOrDefault(item => item.DefaultView != null && item.DefaultView.Frame.Width > 0 && item.DefaultView.Frame.Contains(point));
		}

		#endregion
	}
}
