// Builds an overlay toolbar with more items than fit, lays it out, opens the more popup, taps a
// row, taps the back icon, and prints what each step did. Taps go through the core stand-in's
// touch delivery, as a phone would deliver them.
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Toolbar;

Device.DeviceDispatcher.Install();
var toolbar = new SfOverlayToolbar();
toolbar.Handler = new Device.DeviceViewHandler();
foreach (var name in new[] { "Cut", "Copy", "Paste", "Bold", "Italic", "Underline", "Share", "Delete" })
    toolbar.Items.Add(new SfToolbarItem { Name = name, View = new Label { Text = name }, Alignment = ToolbarItemAlignment.Start });
toolbar.Tapped += (s, e) => Console.WriteLine($"  Tapped: {e.NewToolbarItem?.Name} (before: {e.PreviousToolbarItem?.Name ?? "none"})");

void Layout()
{
    ((IView)toolbar).Measure(360, 56);
    ((IView)toolbar).Arrange(new Rect(0, 0, 360, 56));
}

Layout();
Console.WriteLine($"1. Laid out in 360 x 56, back icon at {toolbar.BackIcon!.Frame}");
foreach (var item in toolbar.Items.OfType<SfToolbarItem>())
    Console.WriteLine($"  {item.Name}: {(toolbar.MoreItems!.Contains(item) ? "in the more popup" : item.View!.Parent is View p ? p.Frame.ToString() : "")}");

Console.WriteLine("2. Tap the more button at the end");
PlatformTouch.Tap(toolbar, new Point(340, 28));
Layout();
var popup = toolbar.Children.OfType<View>().Last();
Console.WriteLine($"  Popup open at {popup.Frame} with {toolbar.MoreItems!.Count} rows");

Console.WriteLine("3. Tap the second row of the popup");
PlatformTouch.Tap(toolbar, new Point(popup.Frame.X + 20, popup.Frame.Y + 60));
Console.WriteLine($"  Popup open: {toolbar.Children.Contains(popup)}");

Console.WriteLine("4. Tap the back icon");
PlatformTouch.Tap(toolbar, new Point(28, 28));
Console.WriteLine($"  Toolbar visible: {toolbar.IsVisible}");
