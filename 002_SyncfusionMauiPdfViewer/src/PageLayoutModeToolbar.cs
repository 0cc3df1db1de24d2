/*
 * Builds the vertical two-button toolbar that switches an SfPdfViewer between continuous and
 * page-by-page layout. The constructor passes a key-to-(icon, label) map to AddItems. AddItems
 * shows each icon in ScrollableToolbar under its key, registers a wrapper in Items, and tints the
 * icon that matches the viewer's current PageLayoutMode. Taps are routed by that key: they close
 * the viewer's mobile popups and outline, set PageLayoutMode, and tint the tapped icon. Touch
 * events separately flash PageLayoutModeSelectionColor while an icon is pressed.
 */
using Syncfusion.Maui.Toolbar;

namespace Syncfusion.Maui.PdfViewer
{
    internal class PageLayoutModeToolbar : Toolbar
    {
        private SfPdfViewer pdfViewer;

        /// <summary>
        /// The icon view last highlighted: either the initially selected mode from AddItems or the
        /// last touched item. The touch handler clears it before highlighting the next one, so the
        /// first touch also removes the initial selection tint.
        /// </summary>
        private View? iconView;

        /// <summary>
        /// Wrapper for the entry that matched the viewer's layout mode when AddItems ran; stays
        /// null if no key matched.
        /// </summary>
        private ToolbarItem? selectedToolbarItem;

        /// <summary>
        /// Reassigned for every entry, so after AddItems it refers to the last one added.
        /// </summary>
        private ToolbarItem? pdfViewerToolbarItem;

        /// <summary>
        /// Falls back to English text when no localized string is returned; the text becomes the
        /// icon's accessibility label.
        /// </summary>
        private string continuousPageText = SfPdfViewerResources.GetLocalizedString("ContinuousPage") ?? "Continuous page";

        private string pageByPageText = SfPdfViewerResources.GetLocalizedString("PageByPage") ?? "Page by page";

        internal PageLayoutModeToolbar(SfPdfViewer pdfviewer)
        {
            this.pdfViewer = pdfviewer;

            this.Name = "PageSettingsToolbar";

            // If ScrollableToolbar is null, AddItems still fills Items but no icon is shown and no
            // tap or touch handler is attached.
            if (ScrollableToolbar != null)
            {
                this.ScrollableToolbar.Orientation = ToolbarOrientation.Vertical;
            }

            // The keys double as item names that the tap handler and PageSettingsLayoutView match
            // on, so they must stay "ContinuousPage" and "PageByPage".
            Dictionary<string, (string fontFamily, string accessibilityText)> ToolbarIconsItems = new Dictionary<string, (string fontFamily, string accessibilityText)>();

            ToolbarIconsItems.Add("ContinuousPage", (ToolbarMaterialFontName.ContinuousPage, continuousPageText));
            ToolbarIconsItems.Add("PageByPage", (ToolbarMaterialFontName.SinglePage, pageByPageText));

            AddItems(ToolbarIconsItems);

            if (ScrollableToolbar != null)
            {
                ScrollableToolbar.Background = Colors.Transparent;
                ScrollableToolbar.Tapped += ScrollableToolbar_Tapped;
                ScrollableToolbar.ItemTouchInteraction += ScrollableToolbar_Touch;
            }
        }

        /// <summary>
        /// Moves the pressed highlight. The previous view is cleared, the touched item's view
        /// becomes iconView, and it gets PageLayoutModeSelectionColor only for a Pressed action.
        /// Any other pointer action leaves it transparent, and a touch without a view resets
        /// iconView to null.
        /// </summary>
        private void ScrollableToolbar_Touch(object? sender, ToolbarItemTouchInteractionEventArgs e)
        {
            if (iconView != null)
            {
                iconView.BackgroundColor = Colors.Transparent;
            }

            this.iconView = (e != null && e.ToolbarItem?.View != null) ? e.ToolbarItem?.View : null;

            if (iconView != null && e != null && e.PointerActions == ToolbarItemPointerActions.Pressed && pdfViewer != null)
            {
                iconView.BackgroundColor = pdfViewer.PageLayoutModeSelectionColor;
            }
            else if (iconView != null)
            {
                iconView.BackgroundColor = Colors.Transparent;
            }
        }

        /// <summary>
        /// Each entry's ToolbarButtonIcon is shown in ScrollableToolbar as an SfToolbarItem named
        /// by its key, and the same icon is wrapped in a ToolbarItem for Items. Resetting iconView
        /// first forgets any earlier highlight rather than clearing it.
        /// </summary>
        internal void AddItems(Dictionary<string, (string fontFamily, string accessibilityText)> ToolbarIconsItems)
        {
            this.iconView = null;

            foreach (var item in ToolbarIconsItems)
            {
                var toolbarMaterialIcon = new ToolbarButtonIcon(item.Value.fontFamily, item.Value.accessibilityText, true);

                // In right-to-left layout only the label gets a 16-unit left margin; otherwise the
                // whole icon's margin is zeroed.
                if (pdfViewer != null && pdfViewer.FlowDirection == FlowDirection.RightToLeft)
                {
                    if (toolbarMaterialIcon.IconLabel != null)
                        toolbarMaterialIcon.IconLabel.Margin = new Thickness(16, 0, 0, 0);
                }
                else
                {
                    toolbarMaterialIcon.Margin = new Thickness(0);
                }

                ScrollableToolbar?.Items?.Add(new SfToolbarItem { View = toolbarMaterialIcon, Alignment = ToolbarItemAlignment.Start, Name = item.Key });

                pdfViewerToolbarItem = new ToolbarItem(toolbarMaterialIcon, item.Key);

                // Example: with PageLayoutMode Single only "PageByPage" matches, becoming
                // selectedToolbarItem and iconView with MobileToolbarIconIsPressedColor. A mode
                // other than these two leaves no item tinted.
                if (pdfViewer != null &&
                    ((pdfViewer.PageLayoutMode == PageLayoutMode.Continuous && item.Key == "ContinuousPage") ||
                    (pdfViewer.PageLayoutMode == PageLayoutMode.Single && item.Key == "PageByPage")))
                {
                    selectedToolbarItem = pdfViewerToolbarItem;
                    iconView = pdfViewerToolbarItem.View;

                    if (iconView != null && pdfViewer != null)
                    {
                        iconView.BackgroundColor = pdfViewer.MobileToolbarIconIsPressedColor;
                    }
                }

                Items?.AddExistingItem(pdfViewerToolbarItem);
            }
        }

        /// <summary>
        /// Acts only on the two known keys; any other named item just gets its accessibility text
        /// set. Both branches hide the more-options, page-settings and zoom-mode mobile views and
        /// the outline before switching the mode.
        /// </summary>
        private void ScrollableToolbar_Tapped(object? sender, ToolbarTappedEventArgs e)
        {
            var pdfViewerPageLayoutName = e.NewToolbarItem?.Name;

            if (pdfViewerPageLayoutName == null || pdfViewer == null)
                return;

            if (e?.NewToolbarItem?.View != null)
            {
                e.NewToolbarItem.View.SetAccessibility(pdfViewerPageLayoutName, "", SemanticHeadingLevel.None);
            }

            if (pdfViewerPageLayoutName.Equals("ContinuousPage"))
            {
                if (this.pdfViewer.MoreOptionToolbarLayoutViewMobile != null)
                    this.pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;

                if (this.pdfViewer.PageSettingsLayoutViewMobile != null)
                    this.pdfViewer.PageSettingsLayoutViewMobile.IsVisible = false;

                if (this.pdfViewer.ZoomModeViewMobile != null)
                    this.pdfViewer.ZoomModeViewMobile.IsVisible = false;

                this.pdfViewer.IsOutlineViewVisible = false;
                this.pdfViewer.PageLayoutMode = PageLayoutMode.Continuous;

                if (e?.NewToolbarItem?.View != null)
                {
                    e.NewToolbarItem.View.BackgroundColor = pdfViewer.MobileToolbarIconIsPressedColor;
                }
            }

            if (pdfViewerPageLayoutName.Equals("PageByPage"))
            {
                if (this.pdfViewer.MoreOptionToolbarLayoutViewMobile != null)
                    this.pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;

                if (this.pdfViewer.PageSettingsLayoutViewMobile != null)
                    this.pdfViewer.PageSettingsLayoutViewMobile.IsVisible = false;

                if (this.pdfViewer.ZoomModeViewMobile != null)
                    this.pdfViewer.ZoomModeViewMobile.IsVisible = false;

                this.pdfViewer.IsOutlineViewVisible = false;
                this.pdfViewer.PageLayoutMode = PageLayoutMode.Single;

                if (e?.NewToolbarItem?.View != null)
                {
                    e.NewToolbarItem.View.BackgroundColor = pdfViewer.MobileToolbarIconIsPressedColor;
                }
            }
        }

        /// <summary>
        /// Ignores the request, so base-class calls neither show nor hide this toolbar.
        /// </summary>
        internal override void ChangeVisibility(bool isVisible)
        {
        }

        /// <summary>
        /// Inserts a wrapper into ScrollableToolbar at overall index i, picking the alignment group
        /// from the current Start and End counts; a negative i appends at Start. Example with 2
        /// Start and 1 End item: i = 1 inserts Start at 1, i = 2 inserts End at |2 - 2| = 0, and i
        /// = 5 inserts Center at |5 - 3| = 2.
        /// </summary>
        internal override void AddItemInToolbar(ToolbarItem toolbarItem, int i)
        {
            if (ScrollableToolbar != null)
            {
                if (i >= 0)
                {
                    int visibleItemsCountAtStart = ScrollableToolbar.Items.OfType<SfToolbarItem>().Count(item => item.Alignment == ToolbarItemAlignment.Start);
                    int visibleItemsCountAtEnd = ScrollableToolbar.Items.OfType<SfToolbarItem>().Count(item => item.Alignment == ToolbarItemAlignment.End);

                    if (ScrollableToolbar?.Items != null && visibleItemsCountAtStart > i)
                    {
                        ScrollableToolbar?.Items?.Insert(i, new SfToolbarItem { View = toolbarItem.View, Alignment = ToolbarItemAlignment.Start, Name = toolbarItem.Name });
                    }
                    else if (ScrollableToolbar?.Items != null && (visibleItemsCountAtStart + visibleItemsCountAtEnd) > i)
                    {
                        ScrollableToolbar?.Items?.Insert(Math.Abs(i - visibleItemsCountAtStart), new SfToolbarItem { View = toolbarItem.View, Alignment = ToolbarItemAlignment.End, Name = toolbarItem.Name });
                    }
                    else if (ScrollableToolbar?.Items != null)
                    {
                        ScrollableToolbar?.Items?.Insert(Math.Abs(i - visibleItemsCountAtStart - visibleItemsCountAtEnd), new SfToolbarItem { View = toolbarItem.View, Alignment = ToolbarItemAlignment.Center, Name = toolbarItem.Name });
                    }
                }
                else
                {
                    ScrollableToolbar?.Items?.Add(new SfToolbarItem { View = toolbarItem.View, Alignment = ToolbarItemAlignment.Start, Name = toolbarItem.Name });
                }
            }
        }
    }
}
