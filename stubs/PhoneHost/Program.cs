// Stand-in for the phone: installs the device, starts the app with its own
// MauiProgram.CreateMauiApp(), prints the current screen as text and takes typed touches.
// Usage: dotnet run --project stubs/PhoneHost [-- --data DIR --api URL]
using Alvalio;
using Device;

string data = "phone-data", api = AppSettings.ApiBaseUrl;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--data") data = args[i + 1];
    if (args[i] == "--api") api = args[i + 1];
}

var phone = new Phone(data);
phone.Install();
AppSettings.ApiBaseUrl = api;
var activity = new Android.App.Activity();
Android.App.Application.Context = activity;
phone.Open(MauiProgram.CreateMauiApp(), activity);
int alertsSeen = 0, sharesSeen = 0, launchesSeen = 0, intentsSeen = 0;

const string Help = "commands: tap TEXT | type FIELD = TEXT | back | link URL | pick PATH | offline | online | show | quit";
Console.WriteLine(Help);
while (true)
{
    await Task.Delay(700);
    Show();
    Console.Write("> ");
    var line = Console.ReadLine()?.Trim();
    if (line == null || line == "quit")
        break;
    var (command, rest) = line.Contains(' ') ? (line[..line.IndexOf(' ')], line[(line.IndexOf(' ') + 1)..].Trim()) : (line, "");
    bool done = true;
    switch (command)
    {
        case "tap": done = phone.Tap(rest); break;
        case "type" when rest.Contains('='): done = phone.Type(rest[..rest.IndexOf('=')].Trim(), rest[(rest.IndexOf('=') + 1)..].Trim()); break;
        case "back": await phone.BackAsync(); break;
        case "link": ((Application)phone.App!).SendOnAppLinkRequestReceived(new Uri(rest)); break;
        case "pick": phone.FilePicker.NextPicks.Enqueue(Path.GetFullPath(rest)); Console.WriteLine("The next file picker picks " + rest); break;
        case "offline": phone.Connectivity.NetworkAccess = Microsoft.Maui.Networking.NetworkAccess.None; break;
        case "online": phone.Connectivity.NetworkAccess = Microsoft.Maui.Networking.NetworkAccess.Internet; break;
        case "show": break;
        default: Console.WriteLine(Help); break;
    }
    if (!done)
        Console.WriteLine("Nothing on the screen answers that.");
}

void Show()
{
    var page = phone.CurrentPage;
    Console.WriteLine($"\n===== {page?.Title} =====");
    if (page is Page shown)
        foreach (var item in shown.ToolbarItems)
            Console.WriteLine($"  [menu] {item.Text}");
    if (phone.Window?.Page is Shell { CurrentItem.Items.Count: > 1 } shell)
        Console.WriteLine("  " + string.Join("  ", shell.CurrentItem.Items.Select(t => $"[tab] {t.Title}")));
    foreach (var element in phone.Elements())
    {
        var text = element switch
        {
            Syncfusion.Maui.PdfViewer.SfPdfViewer viewer => viewer.DocumentStream is Stream document ? $"[pdf] document loaded, {document.Length} bytes" : "[pdf] no document",
            WebView { Source: UrlWebViewSource { Url: string url } } => "[web] " + url,
            _ => Phone.TextOf(element),
        };
        if (string.IsNullOrWhiteSpace(text))
            continue;
        var kind = element switch
        {
            Button => "[button] ",
            InputView or Picker => "[field] ",
            _ when element.Parent is View { GestureRecognizers.Count: > 0 } || element is View { GestureRecognizers.Count: > 0 } => "[tap] ",
            _ => "",
        };
        Console.WriteLine("  " + kind + text);
    }
    foreach (var alert in phone.Alerts.Skip(alertsSeen))
        Console.WriteLine($"  !! {alert.Title}: {alert.Message}  [{alert.Cancel}]" + (alert.Accept == null ? "" : $" [{alert.Accept}]"));
    alertsSeen = phone.Alerts.Count;
    foreach (var alert in phone.OpenAlerts)
        Console.WriteLine($"  !! waiting for a button: {alert.Message}  [{alert.Cancel}] [{alert.Accept}]");
    foreach (var share in phone.Share.Shared.Skip(sharesSeen))
        Console.WriteLine($"  (share sheet) {share.Text}");
    foreach (var uri in phone.Launcher.Opened.Skip(launchesSeen))
        Console.WriteLine($"  (launcher) {uri}");
    foreach (var intent in activity.StartedActivities.Skip(intentsSeen))
        Console.WriteLine($"  (android) {intent.Action} {intent.Data}");
    (sharesSeen, launchesSeen, intentsSeen) = (phone.Share.Shared.Count, phone.Launcher.Opened.Count, activity.StartedActivities.Count);
    Console.WriteLine($"  (window secure: {activity.Window.Flags.HasFlag(Android.Views.WindowManagerFlags.Secure)}, network: {phone.Connectivity.NetworkAccess})");
}
