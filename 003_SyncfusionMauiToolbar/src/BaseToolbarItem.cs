using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Syncfusion.Maui.Toolbar
{
    /// <summary>
    /// Abstract base class for toolbar items. Provides common properties shared by items
    /// that can be added to a <see cref="SfToolbar"/>.
    /// </summary>
    public abstract class BaseToolbarItem : Element
    {
        /// <summary>
        /// Identifies the <see cref="Alignment"/> bindable property.
        /// This bindable property determines the alignment of the toolbar item within its parent layout.
        /// </summary>
        /// <remarks>
        /// Bind to this property or set the <see cref="Alignment"/> property to control how the item is
        /// positioned within <see cref="SfToolbar"/>. The default value is <see cref="ToolbarItemAlignment.Center"/>.
        /// </remarks>
        /// <value>
        /// A <see cref="BindableProperty"/> instance that backs the <see cref="Alignment"/> CLR property.
        /// </value>
        public static readonly BindableProperty AlignmentProperty =
            BindableProperty.Create(nameof(Alignment), typeof(ToolbarItemAlignment), typeof(SfToolbarItem), ToolbarItemAlignment.Center);

        /// <summary>
        /// Gets or sets the alignment for the toolbar item.
        /// </summary>
        /// <value>
        /// A value of the <see cref="ToolbarItemAlignment"/> enum that specifies alignment. The default is <see cref="ToolbarItemAlignment.Center"/>.
        /// </value>
        public ToolbarItemAlignment Alignment
        {
            // The cast always succeeds because the property is registered with type
            // ToolbarItemAlignment, so the stored value is that enum. If nothing has been set or
            // bound, this returns the registered default, Center.
            get { return (ToolbarItemAlignment)GetValue(AlignmentProperty); }
            // Writing through SetValue instead of a field lets the bindable property system
            // validate the type, notify listeners of PropertyChanged, and keep the value in step
            // with bindings and styles applied to AlignmentProperty.
            set { SetValue(AlignmentProperty, value); }
        }
        /// <summary>
        /// Gets or sets the default view for this toolbar item.
        /// </summary>
        internal View? DefaultView { get; set; }

        /// <summary>
        /// Gets or sets the view shown for this item inside the toolbar's "more items" menu.
        /// </summary>
        internal View? MoreItemView { get; set; }
    }
}
