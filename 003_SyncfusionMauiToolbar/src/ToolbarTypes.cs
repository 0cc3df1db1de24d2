namespace Syncfusion.Maui.Toolbar
{
	/// <summary>
	/// Where an item stands in the toolbar: Start and Left at the start, Center in the middle, End
	/// and Right at the end.
	/// </summary>
	public enum ToolbarItemAlignment
	{
		Start,
		Center,
		End,
		Left,
		Right,
	}

	public enum ToolbarOrientation
	{
		Horizontal,
		Vertical,
	}

	/// <summary>
	/// The pointer action of a touch on an item; the same names as the core's pointer actions.
	/// </summary>
	public enum ToolbarItemPointerActions
	{
		Pressed,
		Moved,
		Released,
		Cancelled,
	}

	public class ToolbarTappedEventArgs : EventArgs
	{
		public ToolbarTappedEventArgs(SfToolbarItem? newToolbarItem, SfToolbarItem? previousToolbarItem)
		{
			this.NewToolbarItem = newToolbarItem;
			this.PreviousToolbarItem = previousToolbarItem;
		}

		public SfToolbarItem? NewToolbarItem { get; }

		public SfToolbarItem? PreviousToolbarItem { get; }
	}

	public class ToolbarItemTouchInteractionEventArgs : EventArgs
	{
		public ToolbarItemTouchInteractionEventArgs(SfToolbarItem? toolbarItem, ToolbarItemPointerActions pointerActions)
		{
			this.ToolbarItem = toolbarItem;
			this.PointerActions = pointerActions;
		}

		/// <summary>Null when the touch hit no item.</summary>
		public SfToolbarItem? ToolbarItem { get; }

		public ToolbarItemPointerActions PointerActions { get; }
	}

	public class ToolbarItemLongPressedEventArgs : EventArgs
	{
		public ToolbarItemLongPressedEventArgs(SfToolbarItem toolbarItem)
		{
			this.ToolbarItem = toolbarItem;
		}

		public SfToolbarItem ToolbarItem { get; }
	}

	/// <summary>
	/// What the more-items popup asks of the toolbar that owns it.
	/// </summary>
	internal interface IToolbar
	{
		List<BaseToolbarItem>? MoreItems { get; }

		void InvokeTappedEvent(SfToolbarItem toolbarItem, SfToolbarItem? previousToolbarItem);

		void InvokeTouchEvent(SfToolbarItem? toolbarItem, Syncfusion.Maui.Core.Internals.PointerActions action);

		void InvokeLongPressEvent(SfToolbarItem toolbarItem);

		SfToolbarItem? GetPreviousSelectedItem();

		void UpdatePreviousSelectedItem(SfToolbarItem toolbarItem);

		void HideMoreItemPopup();
	}
}
