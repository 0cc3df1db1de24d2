// Makes a viewer, writes a small PDF and loads it, switches the page layout and picks a markup
// tool through the viewer's phone toolbars, and prints the viewer's state after each step. Taps
// go through the core stand-in's touch delivery, as in the toolbar example.
using Syncfusion.Maui.Core;
using Syncfusion.Maui.PdfViewer;
using Syncfusion.Maui.Toolbar;

Device.DeviceDispatcher.Install();
var viewer = new SfPdfViewer();
var grid = (Grid)viewer.Content;
var bars = grid.Children.Select(c => c is Border b ? b.Content : c).OfType<SfToolbar>().ToList();
var (topBar, menu, card, markup) = (bars[0], bars[1], bars[2], (SfOverlayToolbar)bars[3]);

void State(string step) => Console.WriteLine($"{step}\n  document loaded: {viewer.DocumentStream != null}, page layout: {viewer.PageLayoutMode}, annotation: {viewer.AnnotationMode}, " +
    $"menu shown: {((View)menu.Parent).IsVisible}, card shown: {((View)card.Parent).IsVisible}, markup toolbar shown: {markup.IsVisible}");

void Tap(SfToolbar bar, string name)
{
    bool horizontal = bar.Orientation == ToolbarOrientation.Horizontal;
    ((IView)bar).Measure(horizontal ? 360 : 200, horizontal ? 56 : 400);
    ((IView)bar).Arrange(new Rect(0, 0, horizontal ? 360 : 200, horizontal ? 56 : 400));
    var item = bar.Items.OfType<SfToolbarItem>().Single(i => i.Name == name);
    PlatformTouch.Tap(bar, ((View)item.View!.Parent).Frame.Center);
}

var path = Path.Combine(Path.GetTempPath(), "example.pdf");
File.WriteAllText(path, "%PDF-1.4\n1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n2 0 obj << /Type /Pages /Kids [] /Count 0 >> endobj\ntrailer << /Root 1 0 R >>\n%%EOF\n");
viewer.LoadDocument(File.OpenRead(path));
State("1. Loaded " + path);

Tap(topBar, "MoreOption");
Tap(menu, "PageLayout");
State("2. Tapped the more button, then 'PageLayout' in the menu");

Tap(card, "PageByPage");
State("3. Tapped 'PageByPage' in the page layout card");

Tap(topBar, "MoreOption");
Tap(menu, "TextMarkup");
State("4. Tapped the more button, then 'TextMarkup' in the menu");

Tap(markup, "Highlight");
State("5. Tapped 'Highlight' in the markup toolbar");

Device.DeviceTaps.Tap(markup.BackIcon!);
State("6. Tapped the markup toolbar's back icon");

viewer.DocumentStream!.Dispose();
viewer.UnloadDocument();
State("7. Unloaded the document");
