/*
 * These tests run the PDF viewer's mobile toolbars with no real screen. TapItem lays a toolbar out
 * alone at a fixed size, finds the item's frame and sends a tap or a single pointer action to its
 * centre. OpenMenuEntry goes through the top bar's more-options menu to reach a card or overlay.
 * The tests then check the viewer's mode, which panels are visible and the colours of the icons.
 * Custom toolbar items are also checked for where they land by index, and the tests cover document
 * load and unload and handler removal.
 */
using Syncfusion.Maui.Core;
using Syncfusion.Maui.PdfViewer;
using Syncfusion.Maui.Toolbar;

namespace Tests;

public class PdfViewerTests
{
    /// <summary>
    /// A static constructor runs once, before the first use of this class, so every viewer below is
    /// built with the device dispatcher installed.
    /// </summary>
    static PdfViewerTests() => Device.DeviceDispatcher.Install();

    /// <summary>Lays the bar out alone and delivers a tap, or one touch, at the middle of the item.</summary>
    internal static void TapItem(SfToolbar bar, string name, Syncfusion.Maui.Core.Internals.PointerActions? touch = null)
    {
        // Item frames are only set by layout, so the bar is measured first: wide and short when
        // horizontal, narrow and tall when vertical.
        if (bar.Orientation == ToolbarOrientation.Horizontal)
            ToolbarTests.Layout(bar, 360, 56);
        else
            ToolbarTests.Layout(bar, 200, 400);
        // The name must match exactly one item, or Single throws.
        var frame = bar.Items.OfType<SfToolbarItem>().Single(i => i.Name == name).DefaultView!.Frame;
        // A single action such as Pressed lets a test see the state between press and release; no
        // action sends a full tap.
        if (touch is { } action)
            PlatformTouch.Touch(bar, frame.Center, action);
        else
            PlatformTouch.Tap(bar, frame.Center);
    }

    /// <summary>
    /// The top bar is the first child of the toolbar grid.
    /// </summary>
    static SfToolbar TopBar(SfPdfViewer viewer) => (SfToolbar)viewer.ToolbarGridView.Children[0];

    static void OpenMenuEntry(SfPdfViewer viewer, string entry)
    {
        TapItem(TopBar(viewer), "MoreOption");
        // The menu must be open before one of its entries can be tapped.
        Assert.True(viewer.MoreOptionToolbarLayoutViewMobile!.IsVisible);
        TapItem((SfToolbar)((Border)viewer.MoreOptionToolbarLayoutViewMobile).Content!, entry);
    }

    [Fact]
    public void PageLayoutCardSwitchesTheMode()
    {
        // The outline starts visible so the test can check that picking a layout closes it.
        var viewer = new SfPdfViewer { IsOutlineViewVisible = true };
        var card = viewer.PageSettingsLayoutViewMobile!;
        var bar = (SfToolbar)card.Content!;
        View Icon(string name) => bar.Items.OfType<SfToolbarItem>().Single(i => i.Name == name).View!;
        Assert.Same(viewer.Toolbars.Single(t => t.Name == "PageSettingsToolbar").ScrollableToolbar, bar);

        OpenMenuEntry(viewer, "PageLayout");
        Assert.True(card.IsVisible);
        TapItem(bar, "PageByPage");
        Assert.Equal(PageLayoutMode.Single, viewer.PageLayoutMode);
        Assert.False(viewer.MoreOptionToolbarLayoutViewMobile!.IsVisible);
        Assert.False(card.IsVisible);
        // Choosing a layout closes the open menus and the outline.
        Assert.False(viewer.IsOutlineViewVisible);
        Assert.Equal(viewer.MobileToolbarIconIsPressedColor, Icon("PageByPage").BackgroundColor);

        TapItem(bar, "ContinuousPage");
        Assert.Equal(PageLayoutMode.Continuous, viewer.PageLayoutMode);
        OpenMenuEntry(viewer, "PageLayout");
        Assert.Equal(viewer.MobileToolbarIconIsPressedColor, Icon("ContinuousPage").BackgroundColor);
        // Only the current mode's icon keeps the pressed colour.
        Assert.Equal(Colors.Transparent, Icon("PageByPage").BackgroundColor);

        // A press alone shows the selection colour, and the release clears it, because PageByPage
        // is not the current mode.
        TapItem(bar, "PageByPage", Syncfusion.Maui.Core.Internals.PointerActions.Pressed);
        Assert.Equal(viewer.PageLayoutModeSelectionColor, Icon("PageByPage").BackgroundColor);
        TapItem(bar, "PageByPage", Syncfusion.Maui.Core.Internals.PointerActions.Released);
        Assert.Equal(Colors.Transparent, Icon("PageByPage").BackgroundColor);
    }

    [Theory]
    [InlineData("Highlight", AnnotationMode.Highlight)]
    [InlineData("Underline", AnnotationMode.Underline)]
    [InlineData("StrikeOut", AnnotationMode.StrikeOut)]
    [InlineData("Squiggly", AnnotationMode.Squiggly)]
    public void TextMarkupToolPicksTheModeAndItsEditToolbar(string tool, AnnotationMode mode)
    {
        var viewer = new SfPdfViewer();
        var overlay = viewer.TextMarkupToolbarViewMobile!.OverlayToolbar!;
        OpenMenuEntry(viewer, "TextMarkup");
        Assert.True(overlay.IsVisible);
        TapItem(overlay, tool);
        Assert.Equal(mode, viewer.AnnotationMode);
        Assert.False(viewer.MoreOptionToolbarLayoutViewMobile!.IsVisible);
        // Tapping the tool that is already chosen opens its edit toolbar.
        TapItem(overlay, tool);
        Assert.Single(viewer.Toolbars, t => t.Name == tool + "EditToolbar");

        // The back icon leaves markup mode and hides the overlay.
        Assert.True(Device.DeviceTaps.Tap(overlay.BackIcon!));
        Assert.Equal(AnnotationMode.None, viewer.AnnotationMode);
        Assert.False(overlay.IsVisible);
    }

    [Fact]
    public void CustomItemsLandInTheGroupThatTheirIndexFallsIn()
    {
        Syncfusion.Maui.PdfViewer.ToolbarItem Custom() => new(new Border(), "Custom");
        string Names(SfToolbar bar) => string.Join(",", bar.Items.OfType<SfToolbarItem>().Select(i => $"{i.Name}:{i.Alignment}"));

        var layout = new SfPdfViewer().Toolbars.Single(t => t.Name == "PageSettingsToolbar");
        // Index 1 falls between the two built-in Start items.
        layout.Items!.Insert(1, Custom());
        Assert.Equal("ContinuousPage:Start,Custom:Start,PageByPage:Start", Names(layout.ScrollableToolbar!));
        // Index 3 equals the item count here, yet the new item is expected in the Center group and
        // listed first in the bar.
        layout.Items.Insert(3, Custom());
        Assert.Equal("Custom:Center", Names(layout.ScrollableToolbar!).Split(',')[0]);
        layout.Items.Add(Custom());
        Assert.Equal("Custom:Start", Names(layout.ScrollableToolbar!).Split(',')[^1]);
        // Two built-in items plus three custom ones.
        Assert.Equal(5, layout.Items.Count);

        var markup = new SfPdfViewer().Toolbars.Single(t => t.Name == "TextMarkupToolbar");
        markup.Items!.Insert(0, Custom());
        // A negative index is expected to put the item at the end.
        markup.Items.Insert(-1, Custom());
        Assert.Equal("Custom:Right,Highlight:Right,Underline:Right,StrikeOut:Right,Squiggly:Right,Custom:Right", Names(markup.OverlayToolbar!));
    }

    [Fact]
    public void LoadsAndUnloadsADocumentAndTearsDownItsToolbars()
    {
        var viewer = new SfPdfViewer { ShowToolbars = false };
        Assert.False(viewer.ToolbarGridView.IsVisible);
        var stream = new MemoryStream(new byte[] { 37, 80, 68, 70 });
        viewer.LoadDocument(stream);
        Assert.Same(stream, viewer.DocumentStream);
        viewer.UnloadDocument();
        Assert.Null(viewer.DocumentStream);

        // Setting a handler and then clearing it must remove the overlay toolbar.
        viewer.Handler = new Device.DeviceViewHandler();
        viewer.Handler = null;
        Assert.Null(viewer.TextMarkupToolbarViewMobile!.OverlayToolbar);
    }
}
