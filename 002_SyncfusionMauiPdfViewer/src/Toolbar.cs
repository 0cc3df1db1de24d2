using System.Collections;
using Syncfusion.Maui.Toolbar;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// A toolbar of the viewer: a named set of items shown through one of its toolbar controls.
    /// </summary>
    public abstract class Toolbar
    {
        protected Toolbar()
        {
            this.ScrollableToolbar = new SfToolbar();
            this.Items = new ToolbarItemCollection(this);
        }

        /// <summary>
        /// The name that finds the toolbar in the viewer's Toolbars.
        /// </summary>
        public string Name { get; internal set; } = string.Empty;

        public ToolbarItemCollection? Items { get; internal set; }

        internal SfToolbar? ScrollableToolbar { get; set; }

        internal SfToolbar? FixedToolbar { get; set; }

        internal SfOverlayToolbar? OverlayToolbar { get; set; }

        internal View? FixedToolbarView { get; set; }

        internal virtual void ChangeVisibility(bool isVisible)
        {
        }

        /// <summary>
        /// Shows an item that was added to Items at the given index; a negative index appends it.
        /// </summary>
        internal virtual void AddItemInToolbar(ToolbarItem toolbarItem, int i)
        {
        }
    }

    /// <summary>
    /// An item of a viewer toolbar: a view and the name it is found by.
    /// </summary>
    public class ToolbarItem
    {
        public ToolbarItem(View view, string name)
        {
            this.View = view;
            this.Name = name;
        }

        public View View { get; }

        public string Name { get; }
    }

    /// <summary>
    /// The items of a viewer toolbar. Items the toolbar already shows are only recorded; an item
    /// added or inserted from outside is also shown through the toolbar.
    /// </summary>
    public class ToolbarItemCollection : IEnumerable<ToolbarItem>
    {
        private readonly List<ToolbarItem> items = new();
        private readonly Toolbar owner;

        internal ToolbarItemCollection(Toolbar owner)
        {
            this.owner = owner;
        }

        public int Count => this.items.Count;

        public ToolbarItem this[int index] => this.items[index];

        public void Add(ToolbarItem item)
        {
            this.items.Add(item);
            this.owner.AddItemInToolbar(item, -1);
        }

        public void Insert(int index, ToolbarItem item)
        {
            this.items.Insert(Math.Clamp(index, 0, this.items.Count), item);
            this.owner.AddItemInToolbar(item, index);
        }

        internal void AddExistingItem(ToolbarItem item)
        {
            this.items.Add(item);
        }

        public IEnumerator<ToolbarItem> GetEnumerator() => this.items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
