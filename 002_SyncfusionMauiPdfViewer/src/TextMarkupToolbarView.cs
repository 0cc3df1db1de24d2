/*
 * Builds the mobile overlay toolbar that offers the highlight, underline, strike-out and squiggly
 * text markup tools plus a back icon, and turns taps on it into changes of the viewer's annotation
 * mode. The constructor creates the overlay toolbar first and then fills it from a name-to-icon
 * table. The table keys become the item names, and the tap handler matches on those same strings,
 * so renaming one side breaks the other. Choosing a tool creates that tool's edit toolbar on the
 * viewer the first time, registers it, and sets the matching annotation mode; the back icon resets
 * the mode to none. DisposeItem tears down and nulls the child toolbars, after which the
 * visibility and insertion overrides do nothing because they check for a null overlay toolbar.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Toolbar;
using System.Collections.Generic;
using System.Linq;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Toolbar that shows the text markup annotation tools on mobile.
    /// </summary>
    internal class TextMarkupToolbarView : Toolbar
    {
        /// <summary>
        /// Instance of SfPdfViewer.
        /// </summary>
        private SfPdfViewer pdfViewer;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextMarkupToolbarView"/> class.
        /// </summary>
        /// <param name="pdfviewer">A pdfviewer.</param>
        public TextMarkupToolbarView(SfPdfViewer pdfviewer)
        {
            pdfViewer = pdfviewer;
            this.Name = "TextMarkupToolbar";
            // The overlay toolbar must exist before AddItems runs. If it were null, AddItems would
            // skip the back icon and never attach the tap and touch handlers.
            OverlayToolbar = new SfOverlayToolbar();
            this.Items = new ToolbarItemCollection(this);
            // Each key is both the item name and the exact string TextMarkupToolbar_Tapped
            // compares against. AddItems treats the back-icon key separately. Every icon is given
            // a null colour.
            var ToolbarIconsItems = new Dictionary<string, (string, Color)>
            {
                { "TextMarkupToolbarBackIcon", (ToolbarMaterialFontName.BackIcon, null) },
                { "Highlight", (ToolbarMaterialFontName.Highlight, null) },
                { "Underline", (ToolbarMaterialFontName.Underline, null) },
                { "StrikeOut", (ToolbarMaterialFontName.StrikeThrough, null) },
                { "Squiggly", (ToolbarMaterialFontName.Squiggly, null) }
            };

            this.AddItems(ToolbarIconsItems);
            this.OverlayToolbar!.Background = pdfViewer.MobileToolbarBackgroundColor;
        }

        /// <summary>
        /// Used to dispose the items in the toolbar.
        /// </summary>
        internal void DisposeItem()
        {
            // Clears each item's reference to its view before the collection is emptied. Entries
            // that are not SfToolbarItem or have no view are left untouched.
            if (ScrollableToolbar?.Items != null)
            {
                for (int i = 0; i < ScrollableToolbar.Items.Count; i++)
                {
                    if (ScrollableToolbar.Items[i] is SfToolbarItem toolbarItem && toolbarItem.View is not null)
                    {
                        toolbarItem.View = null;
                    }
                }
            }

            ScrollableToolbar?.Items?.Clear();
            ScrollableToolbar?.Clear();
            // Nulling the reference makes later null-conditional accesses to the scrollable
            // toolbar no-ops; the fixed and overlay toolbars below get the same treatment.
            ScrollableToolbar = null;
            if (FixedToolbar?.Items != null)
            {
                for (int i = 0; i < FixedToolbar.Items.Count; i++)
                {
                    if (FixedToolbar.Items[i] is SfToolbarItem toolbarItem && toolbarItem.View is not null)
                    {
                        toolbarItem.View = null;
                    }
                }
            }

            FixedToolbar?.Items?.Clear();
            FixedToolbar?.Clear();
            FixedToolbar = null;
            if (OverlayToolbar?.Items != null)
            {
                for (int i = 0; i < OverlayToolbar.Items.Count; i++)
                {
                    if (OverlayToolbar.Items[i] is SfToolbarItem toolbarItem && toolbarItem.View is not null)
                    {
                        toolbarItem.View = null;
                    }
                }
            }

            OverlayToolbar?.Items?.Clear();
            // The overlay toolbar gets more teardown than the other two. It is disposed, its
            // children are cleared, and its platform handler is disconnected and dropped, all
            // while the reference is still set.
            OverlayToolbar?.Dispose();
            OverlayToolbar?.Children.Clear();
            OverlayToolbar?.Clear();
            OverlayToolbar?.Handler?.DisconnectHandler();
            if (OverlayToolbar != null) OverlayToolbar.Handler = null;
            // Once this is null, ChangeVisibility and AddItemInToolbar skip all their work.
            OverlayToolbar = null;
            this.FixedToolbarView = null;
        }

        /// <summary>
        /// Used to add the tools to the text markup toolbar.
        /// </summary>
        /// <param name="ToolbarIconsItems">Items to be displayed in the toolbar.</param>
        internal void AddItems(Dictionary<string, (string, Color)> ToolbarIconsItems)
        {
            foreach (var kvp in ToolbarIconsItems)
            {
                // Creates one icon object per entry. For a tool, this same object becomes the view
                // of both the overlay item and the ToolbarItem registered in Items.
                ToolbarButtonIcon markupButtonIcon = new ToolbarButtonIcon(kvp.Value.Item1, kvp.Value.Item2, null);
                // The back icon becomes the overlay's BackIcon rather than an item, so it has no
                // name or alignment. Taps on it reach TapGestureRecognizer_Tapped through its own
                // gesture recognizer, not the toolbar's Tapped event.
                if (kvp.Key.Equals("TextMarkupToolbarBackIcon") && this.OverlayToolbar != null)
                {
                    this.OverlayToolbar.BackIcon = markupButtonIcon;
                    if (this.pdfViewer.FlowDirection == FlowDirection.RightToLeft)
                    {
                        // In right-to-left layouts the back icon is turned 180 degrees so it
                        // points the other way.
                        OverlayToolbar.BackIcon.Rotation = 180;
                    }

                    TapGestureRecognizer backtappedGestureRecognizer = new TapGestureRecognizer();
                    backtappedGestureRecognizer.Tapped += this.TapGestureRecognizer_Tapped;
                    this.OverlayToolbar.BackIcon.GestureRecognizers.Add(backtappedGestureRecognizer);
                }
                else
                {
                    // Tablets get 49-unit margins on both sides, and other idioms get 16 on the
                    // left and 20 on the right; the vertical margin is 12 in both cases.
                    markupButtonIcon.Margin = DeviceInfo.Current.Idiom == DeviceIdiom.Tablet ? new Thickness(49, 12, 49, 12) : new Thickness(16, 12, 20, 12);
                    // Tools are right-aligned and named by their key, which is how
                    // TextMarkupToolbar_Tapped identifies them.
                    OverlayToolbar?.Items?.Add(new SfToolbarItem
                    {
                        View = markupButtonIcon,
                        Alignment = ToolbarItemAlignment.Right,
                        Name = kvp.Key,
                    });

                    ToolbarItem markupToolbarItem = new ToolbarItem(markupButtonIcon, kvp.Key);
                    // Also registers a ToolbarItem wrapping the same icon in this toolbar's Items
                    // collection.
                    Items?.AddExistingItem(markupToolbarItem);
                }
            }


            // The handlers are attached after all entries are processed, and only when the overlay
            // toolbar exists.
            if (this.OverlayToolbar != null)
            {
                this.OverlayToolbar.Tapped += this.TextMarkupToolbar_Tapped;
                this.OverlayToolbar.ItemTouchInteraction += this.TextMarkupToolbar_Touch;
            }
        }

        /// <summary>
        /// Occurs when tapped on the gesture recognizer.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">An object that contains the event data</param>
        private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
        {
            // Leaving the markup tools turns annotation off first. It then hides the more-options
            // layout and, if it is showing, the text markup overlay.
            this.pdfViewer.AnnotationMode = AnnotationMode.None;
            if (this.pdfViewer.MoreOptionToolbarLayoutViewMobile != null)
            {
                this.pdfViewer.MoreOptionToolbarLayoutViewMobile!.IsVisible = false;
            }

            // Reads the overlay through the viewer's TextMarkupToolbarViewMobile property rather
            // than this instance's own field.
            if (this.pdfViewer.TextMarkupToolbarViewMobile?.OverlayToolbar != null && this.pdfViewer.TextMarkupToolbarViewMobile.OverlayToolbar.IsVisible)
            {
                this.pdfViewer.TextMarkupToolbarViewMobile.OverlayToolbar.IsVisible = false;
            }
        }

        /// <summary>
        /// Used to perform action when item is pressed.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">An object that contains the event data</param>
        private void TextMarkupToolbar_Touch(object? sender, ToolbarItemTouchInteractionEventArgs e)
        {
            // Gives pressed feedback. A Pressed action paints the viewer's pressed colour, and
            // every other pointer action resets the view to transparent. Events without an item
            // view change nothing.
            View? item = e?.ToolbarItem?.View;

            if (item != null && e!.PointerActions == ToolbarItemPointerActions.Pressed)
            {
                item.BackgroundColor = this.pdfViewer.MobileToolbarIconIsPressedColor;
            }
            else if (item != null)
            {
                item.BackgroundColor = Colors.Transparent;
            }
        }

        /// <summary>
        /// Used to perform action when the item is tapped.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">An object that contains the event data</param>
        private void TextMarkupToolbar_Tapped(object sender, ToolbarTappedEventArgs e)
        {
            // Stops at once for an item without a name or when there is no viewer.
            string? itemName = e.NewToolbarItem?.Name;
            if (itemName == null || pdfViewer == null)
            {
                return;
            }

            if (e?.NewToolbarItem?.View != null)
            {
                // Sets the item's accessibility text to its name, with an empty second argument.
                e.NewToolbarItem.View.SetAccessibility(itemName, "");
            }

            // string.Equals here is ordinal and case-sensitive, so only the exact constructor keys
            // match; any other name gets only the accessibility update. Each branch follows the
            // same order: create the edit toolbar only if the viewer has none, add it to Toolbars,
            // set the annotation mode, then hide the more-options layout.
            if (itemName.Equals("Highlight"))
            {
                if (pdfViewer.HighlightEditToolbarViewMobile == null)
                {
                    // The null check means repeated taps reuse one edit toolbar instead of adding
                    // another to Toolbars each time.
                    pdfViewer.HighlightEditToolbarViewMobile = new HighlightAnnotationToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.HighlightEditToolbarViewMobile);
                }

                pdfViewer.AnnotationMode = AnnotationMode.Highlight;
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null)
                {
                    pdfViewer.MoreOptionToolbarLayoutViewMobile!.IsVisible = false;
                }
            }
            else if (itemName.Equals("Underline"))
            {
                if (pdfViewer.UnderlineEditToolbarViewMobile == null)
                {
                    pdfViewer.UnderlineEditToolbarViewMobile = new UnderlineAnnotationToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.UnderlineEditToolbarViewMobile);
                }

                pdfViewer.AnnotationMode = AnnotationMode.Underline;
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null)
                {
                    pdfViewer.MoreOptionToolbarLayoutViewMobile!.IsVisible = false;
                }
            }
            else if (itemName.Equals("StrikeOut"))
            {
                if (pdfViewer.StrikeOutEditToolbarViewMobile == null)
                {
                    pdfViewer.StrikeOutEditToolbarViewMobile = new StrikeOutAnnotationToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.StrikeOutEditToolbarViewMobile);
                }

                pdfViewer.AnnotationMode = AnnotationMode.StrikeOut;
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null)
                {
                    pdfViewer.MoreOptionToolbarLayoutViewMobile!.IsVisible = false;
                }
            }
            else if (itemName.Equals("Squiggly"))
            {
                if (pdfViewer.SquigglyEditToolbarViewMobile == null)
                {
                    pdfViewer.SquigglyEditToolbarViewMobile = new SquigglyAnnotationToolbarView(pdfViewer);
                    pdfViewer.Toolbars?.Add(pdfViewer.SquigglyEditToolbarViewMobile);
                }

                // The mode is set after the edit toolbar exists, the same as in the other three
                // branches.
                pdfViewer.AnnotationMode = AnnotationMode.Squiggly;
                if (pdfViewer.MoreOptionToolbarLayoutViewMobile != null)
                {
                    pdfViewer.MoreOptionToolbarLayoutViewMobile!.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Change the visibility of the toolbar and removing from the toolbar layout View.
        /// </summary>
        /// <param name="isVisible">The value to change the visibility of the toolbar</param>
        internal override void ChangeVisibility(bool isVisible)
        {
            if (OverlayToolbar != null)
            {
                OverlayToolbar.IsVisible = isVisible;
            }

            // Hiding also removes the overlay from the viewer's toolbar grid. Showing only sets
            // IsVisible and does not add the overlay back to the grid here.
            if (pdfViewer?.ToolbarGridView != null)
            {
                if (!isVisible)
                {
                    pdfViewer.ToolbarGridView.Children.Remove(OverlayToolbar);
                }
            }
        }

        /// <summary>
        /// Used to add a specific toolbarItem at the given position in the overlaytoolbar.
        /// </summary>
        /// <param name="toolbarItem">The toolbarItem that needs to be added.</param>
        /// <param name="i">The position at which the toolbarItem needs to be added.</param>
        internal override void AddItemInToolbar(ToolbarItem toolbarItem, int i)
        {
            if (OverlayToolbar != null)
            {
                if (i >= 0)
                {
                    // Position i counts left items first, then center items, then right items, and
                    // the alignment follows whichever group i falls in. Example with 2 left and 1
                    // center: i = 1 inserts a Left item at index 1; i = 2 inserts a Center item at
                    // index 2 - 2 = 0; i = 5 inserts a Right item at index 5 - 2 - 1 = 2.
                    int leftside = OverlayToolbar.Items.OfType<SfToolbarItem>().Count(item => item.Alignment == ToolbarItemAlignment.Left);
                    int centerside = OverlayToolbar.Items.OfType<SfToolbarItem>().Count(item => item.Alignment == ToolbarItemAlignment.Center);
                    if (OverlayToolbar?.Items != null && leftside > i)
                    {
                        // The new item reuses the given item's view object instead of creating
                        // another view.
                        OverlayToolbar?.Items?.Insert(i, new SfToolbarItem
                        {
                            View = toolbarItem.View,
                            Alignment = ToolbarItemAlignment.Left,
                            Name = toolbarItem.Name
                        });
                    }
                    else if (OverlayToolbar?.Items != null && (leftside + centerside) > i)
                    {
                        // Math.Abs leaves the value unchanged, because this branch is reached only
                        // when i is at least leftside.
                        OverlayToolbar?.Items?.Insert(Math.Abs(i - leftside), new SfToolbarItem
                        {
                            View = toolbarItem.View,
                            Alignment = ToolbarItemAlignment.Center,
                            Name = toolbarItem.Name
                        });
                    }
                    else if (OverlayToolbar?.Items != null)
                    {
                        // This branch is reached only when i is at least leftside + centerside, so
                        // the subtraction is never negative.
                        OverlayToolbar?.Items?.Insert(Math.Abs(i - leftside - centerside), new SfToolbarItem
                        {
                            View = toolbarItem.View,
                            Alignment = ToolbarItemAlignment.Right,
                            Name = toolbarItem.Name
                        });
                    }
                }
                else
                {
                    // A negative position appends the item at the end as right-aligned.
                    OverlayToolbar?.Items?.Add(new SfToolbarItem
                    {
                        View = toolbarItem.View,
                        Alignment = ToolbarItemAlignment.Right,
                        Name = toolbarItem.Name
                    });
                }
            }
        }
    }
}
