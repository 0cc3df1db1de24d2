/*
 * Tests the Syncfusion toolbar controls without a real screen. Each test builds a toolbar, lays it
 * out at a fixed size through Measure and Arrange, and drives it with simulated taps and long
 * presses at computed points. It then checks item frames, events and popup state. A DispatchProxy
 * over ICanvas records draw calls so the overlay toolbar's drawing can be inspected, and from the
 * frames asserted each Border-based item takes 48 units along the bar.
 */
using System.Reflection;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Toolbar;

namespace Tests;

/// <summary>Records what is drawn on it.</summary>
public class CanvasRecorder : DispatchProxy
{
    /// <summary>
    /// Each drawing call in order with its arguments, or an empty array when the call had none.
    /// </summary>
    public List<(string Name, object?[] Args)> Calls { get; } = new();

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        Calls.Add((method!.Name, args ?? []));
        // Value-returning calls get that type's default value, so callers never unbox a null; void
        // and reference returns give null.
        return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
    }
}

public class ToolbarTests
{
    /// <summary>
    /// Installs the dispatcher once, before any test in the class builds a control.
    /// </summary>
    static ToolbarTests() => Device.DeviceDispatcher.Install();

    /// <summary>
    /// Measure must come before Arrange; the frames asserted are those produced by arranging at the
    /// origin.
    /// </summary>
    internal static void Layout(IView view, double width, double height)
    {
        view.Measure(width, height);
        view.Arrange(new Rect(0, 0, width, height));
    }

    static SfToolbarItem Item(string name, ToolbarItemAlignment alignment = ToolbarItemAlignment.Start) =>
        new() { Name = name, View = new Border(), Alignment = alignment };

    /// <summary>
    /// The frame of the view the toolbar made for the item, which is what layout positions.
    /// </summary>
    static Rect FrameOf(SfToolbarItem item) => item.DefaultView!.Frame;

    [Fact]
    public void OverlayToolbarMakesItsBackIconThatHidesIt()
    {
        var bar = new SfOverlayToolbar();
        // The back icon is only created once a handler is attached.
        Assert.Null(bar.BackIcon);
        bar.Handler = new Device.DeviceViewHandler();
        var back = Assert.IsType<ToolbarIconButton>(bar.BackIcon);
        Assert.Equal(SfIcon.ArrowLeft, back.IconView.Icon);
        var item = Item("A");
        bar.Items.Add(item);
        Layout(bar, 390, 56);
        // Items start after the back icon and its divider, which the divider test places at x 56
        // with a width of 1.
        Assert.True(FrameOf(item).X >= 57);

        // A tap inside the back icon's area hides the whole toolbar.
        PlatformTouch.Tap(bar, new Point(20, 28));
        Assert.False(bar.IsVisible);

        bar.IsVisible = true;
        // The icon's accessibility click hides the toolbar the same way.
        back.IconView.SemanticsNode!.OnClick!(back.IconView.SemanticsNode);
        Assert.False(bar.IsVisible);

        bar.BackIconColor = Colors.Red;
        // Changing BackIconColor after creation reaches the icon that already exists.
        Assert.Equal(Colors.Red, back.IconView.IconColor);

        var vertical = new SfOverlayToolbar { Orientation = ToolbarOrientation.Vertical };
        var own = new Border();
        var kept = new SfOverlayToolbar { BackIcon = own };
        vertical.Handler = new Device.DeviceViewHandler();
        kept.Handler = new Device.DeviceViewHandler();
        // A vertical toolbar points its back arrow down, and a back icon set beforehand is kept
        // rather than replaced.
        Assert.Equal(SfIcon.ArrowDown, ((ToolbarIconButton)vertical.BackIcon!).IconView.Icon);
        Assert.Same(own, kept.BackIcon);
    }

    [Fact]
    public void OverlayDrawsTheDividerOnlyWithABackIcon()
    {
        var bar = new SfOverlayToolbar();
        var canvas = DispatchProxy.Create<ICanvas, CanvasRecorder>();
        var recorder = (CanvasRecorder)(object)canvas;
        bar.Draw(canvas, new RectF(0, 0, 390, 56));
        // Without a handler there is no back icon, so no divider is drawn.
        Assert.DoesNotContain(recorder.Calls, c => c.Name == "FillRectangle");

        bar.Handler = new Device.DeviceViewHandler();
        bar.Draw(canvas, new RectF(0, 0, 390, 56));
        // Calls accumulate across both draws, so Single over the whole list also confirms the
        // first draw had none.
        var fill = Assert.Single(recorder.Calls, c => c.Name == "FillRectangle");
        // The divider is 1 wide at x 56, just past the back icon, and 28 high from y 14, centred
        // in the 56 height: 14 + 28 + 14 = 56.
        Assert.Equal(new object?[] { 56f, 14f, 1f, 28f }, fill.Args);
    }

    [Fact]
    public void ItemsAreLaidOutByAlignmentAndOrientation()
    {
        var bar = new SfToolbar();
        var start = Item("S");
        var left = Item("L", ToolbarItemAlignment.Left);
        var center = Item("C", ToolbarItemAlignment.Center);
        var end = Item("E", ToolbarItemAlignment.End);
        var right = Item("R", ToolbarItemAlignment.Right);
        // Items are added out of order, so their positions come from alignment alone.
        foreach (var item in new[] { right, center, start, end, left })
            bar.Items.Add(item);
        // At 480 wide with 48-wide items, Start sits at 0, Left follows at 48, Center at (480 -
        // 48) / 2 = 216, End at 480 - 48 = 432, and Right just before it at 384.
        Layout(bar, 480, 56);
        Assert.Equal(new Rect(0, 0, 48, 56), FrameOf(start));
        Assert.Equal(48, FrameOf(left).X);
        Assert.Equal(216, FrameOf(center).X);
        Assert.Equal(384, FrameOf(right).X);
        Assert.Equal(432, FrameOf(end).X);

        var inserted = Item("I");
        bar.Items.Insert(0, inserted);
        bar.Orientation = ToolbarOrientation.Vertical;
        // The item inserted at the front takes the first slot and pushes Start down to 48, and the
        // same alignment rules now apply along the height.
        Layout(bar, 56, 480);
        Assert.Equal(new Rect(0, 0, 56, 48), FrameOf(inserted));
        Assert.Equal(48, FrameOf(start).Y);
        Assert.Equal(432, FrameOf(end).Y);

        bar.Items.Clear();
        Layout(bar, 56, 480);
        // With no items, layout removes every child view.
        Assert.Empty(bar.Children);
    }

    [Fact]
    public void TappingAnItemRaisesTappedAndMovesTheSelection()
    {
        var bar = new SfToolbar();
        var first = Item("A");
        var second = Item("B");
        bar.Items.Add(first);
        bar.Items.Add(second);
        Layout(bar, 390, 56);
        var taps = new List<(string?, string?)>();
        var touches = new List<(string?, ToolbarItemPointerActions)>();
        bar.Tapped += (s, e) => taps.Add((e.NewToolbarItem?.Name, e.PreviousToolbarItem?.Name));
        bar.ItemTouchInteraction += (s, e) => touches.Add((e.ToolbarItem?.Name, e.PointerActions));

        // x 10 falls in the first 48-wide item and x 60 in the second.
        PlatformTouch.Tap(bar, new Point(10, 28));
        PlatformTouch.Tap(bar, new Point(60, 28));
        // Each Tapped pairs the new item with the previously selected one, which is null on the
        // first tap.
        Assert.Equal(new[] { ("A", (string?)null), ("B", "A") }, taps);
        // ItemTouchInteraction reports the press before the release for the same item.
        Assert.Equal(("A", ToolbarItemPointerActions.Pressed), touches[0]);
        Assert.Equal(("A", ToolbarItemPointerActions.Released), touches[1]);
        Assert.False(((DefaultToolbarItemView)first.DefaultView!).IsSelected);
        Assert.True(((DefaultToolbarItemView)second.DefaultView!).IsSelected);

        // x 300 hits no item, so no Tapped is raised.
        PlatformTouch.Tap(bar, new Point(300, 28));
        Assert.Equal(2, taps.Count);
    }

    [Fact]
    public void ItemsThatDoNotFitGoToTheMoreItemsPopup()
    {
        var bar = new SfToolbar();
        var items = Enumerable.Range(0, 6).Select(i => Item("I" + i)).ToList();
        items.ForEach(bar.Items.Add);
        // The separator goes between I4 and I5 and becomes the null entry among the overflow
        // items.
        bar.Items.Insert(5, new SeparatorToolbarItem());
        Layout(bar, 200, 56);
        // At 200 wide only I0 to I2 stay on the bar, and the rest, separator included, go to
        // MoreItems in order.
        Assert.Equal(new[] { "I3", "I4", null, "I5" }, bar.MoreItems!.Select(i => (i as SfToolbarItem)?.Name));
        // An overflowed item keeps its view but is given zero width.
        Assert.Equal(0, FrameOf(items[4]).Width);
        var taps = new List<string?>();
        var longPresses = new List<string?>();
        bar.Tapped += (s, e) => taps.Add(e.NewToolbarItem?.Name);
        bar.ItemLongPressed += (s, e) => longPresses.Add(e.ToolbarItem.Name);

        void Open()
        {
            // x 176 hits the more-items button, and the popup only appears as a child after
            // another layout pass.
            PlatformTouch.Tap(bar, new Point(176, 28));
            Layout(bar, 200, 56);
            Assert.True(bar.Children.OfType<MoreItemsLayout>().Any());
        }

        Open();
        var popup = bar.Children.OfType<MoreItemsLayout>().Single();
        // The popup opens under the bar at y 56, ends at the right edge (12 + 188 = 200) and is
        // 121 high: three 40-high rows plus the 1-high separator.
        Assert.Equal(new Rect(12, 56, 188, 121), popup.Frame);
        // The separator is the third child, at y 80 after two rows, inset 10 on each side: 188 -
        // 20 = 168.
        Assert.Equal(new Rect(10, 80, 168, 1), popup.Children[2].Frame);
        // The middle of the second row is I4; tapping it raises Tapped (the tap that opened the
        // popup raised none), selects I4 and closes the popup.
        PlatformTouch.Tap(bar, new Point(100, 56 + 40 + 20));
        Assert.Equal(new[] { "I4" }, taps);
        Assert.True(((DefaultToolbarItemView)items[4].DefaultView!).IsSelected);
        Assert.False(bar.Children.OfType<MoreItemsLayout>().Any());

        Open();
        // The fourth row starts at 81, below the separator, and a long press there reports I5 and
        // closes the popup.
        PlatformTouch.LongPress(bar, new Point(100, 56 + 81 + 20));
        Assert.Equal(new[] { "I5" }, longPresses);
        Assert.False(bar.Children.OfType<MoreItemsLayout>().Any());

        Open();
        // A tap on the separator raises no Tapped but still closes the popup.
        PlatformTouch.Tap(bar, new Point(100, 56 + 80));
        Assert.Single(taps);
        Assert.False(bar.Children.OfType<MoreItemsLayout>().Any());
    }
}
