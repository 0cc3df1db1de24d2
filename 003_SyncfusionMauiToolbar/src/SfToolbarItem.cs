namespace Syncfusion.Maui.Toolbar
{
	/// <summary>
	/// An item of the toolbar that shows a view of its own.
	/// </summary>
	public class SfToolbarItem : BaseToolbarItem
	{
		private View? view;

		public string? Name { get; set; }

		/// <summary>
		/// The view shown for the item; a change reaches the item's view in the toolbar at once.
		/// </summary>
		public View? View
		{
			get => this.view;
			set
			{
				this.view = value;
				(this.DefaultView as DefaultToolbarItemView)?.UpdateContent(value);
			}
		}
	}

	/// <summary>
	/// A line between two groups of items.
	/// </summary>
	public class SeparatorToolbarItem : BaseToolbarItem
	{
	}
}
