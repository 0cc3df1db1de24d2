// Stand-in for the phone itself: it installs the device (dispatcher, main thread, Essentials),
// opens the app's window on "the screen", answers alerts, plays the web view's part (loads the
// page's address and raises Navigated for each address reached, redirects included), and finds
// and works what the screen shows. The phone program and the tests drive the app through it.
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Storage;

namespace Device
{
    public record Alert(string Title, string Message, string? Accept, string Cancel)
    {
        internal TaskCompletionSource<bool> Answer { get; } = new();
    }

    public sealed partial class Phone
    {
        public Phone(string dataFolder)
        {
            DataFolder = Directory.CreateDirectory(dataFolder).FullName;
            Preferences = new DevicePreferences(new FileStore(Path.Combine(DataFolder, "preferences.json")));
            SecureStorage = new DeviceSecureStorage(new FileStore(Path.Combine(DataFolder, "securestorage.json")));
            FileSystem = new DeviceFileSystem(DataFolder);
        }

        public string DataFolder { get; }
        public DevicePreferences Preferences { get; }
        public DeviceSecureStorage SecureStorage { get; }
        public DeviceFileSystem FileSystem { get; }
        public DeviceConnectivity Connectivity { get; } = new();
        public DeviceShare Share { get; } = new();
        public DeviceLauncher Launcher { get; } = new();
        public DeviceFilePicker FilePicker { get; } = new();

        /// <summary>Every alert shown, in order.</summary>
        public List<Alert> Alerts { get; } = new();

        /// <summary>The addresses that web views reached, in order.</summary>
        public List<string> WebNavigations { get; } = new();

        public IApplication? App { get; private set; }
        public Window? Window { get; private set; }

        /// <summary>Makes this phone the one the MAUI calls reach; call it before the app starts.</summary>
        public void Install()
        {
            DeviceDispatcher.Install();
            typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)!
                .Invoke(null, new object[] { new Func<bool>(() => true), new Action<Action>(action => action()) });
            SetDefault(typeof(Microsoft.Maui.Storage.Preferences), "SetDefault", Preferences);
            SetDefault(typeof(Microsoft.Maui.Storage.SecureStorage), "SetDefault", SecureStorage);
            SetDefault(typeof(Microsoft.Maui.Storage.FileSystem), "SetCurrent", FileSystem);
            SetDefault(typeof(Microsoft.Maui.Networking.Connectivity), "SetCurrent", Connectivity);
            SetDefault(typeof(Microsoft.Maui.ApplicationModel.DataTransfer.Share), "SetDefault", Share);
            SetDefault(typeof(Microsoft.Maui.ApplicationModel.Launcher), "SetDefault", Launcher);
            SetDefault(typeof(Microsoft.Maui.Storage.FilePicker), "SetDefault", FilePicker);
        }

        private static void SetDefault(Type type, string method, object implementation) =>
            type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, new[] { implementation });

        /// <summary>Opens the app's window on the screen; platformView is what the window's handler shows the app (its activity).</summary>
        public Window Open(MauiApp mauiApp, object? platformView = null)
        {
            App = mauiApp.Services.GetRequiredService<IApplication>();
            var window = (Window)App.CreateWindow(null);
            window.DescendantAdded += (sender, e) => Attach(e.Element);
            window.Handler = new DeviceViewHandler(new MauiContext(new Services(mauiApp.Services, this)), platformView);
            // The platform window starts listening for the app's alerts once it is shown.
            var alertManager = typeof(Window).GetProperty("AlertManager", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(window)!;
            alertManager.GetType().GetMethod("Subscribe")!.Invoke(alertManager, null);
            foreach (var element in Descendants(window))
                Attach(element);
            Window = window;
            if (window.Page is Shell shell)
            {
                // The platform's shell renderer makes the page of the content it shows.
                shell.PropertyChanged += (sender, e) => { if (e.PropertyName is nameof(Shell.CurrentState) or nameof(Shell.CurrentItem)) ShowShellContent(shell); };
                ShowShellContent(shell);
            }
            ((IWindow)window).Created();
            ((IWindow)window).Activated();
            return window;
        }

        private static void ShowShellContent(Shell shell)
        {
            if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
                content.GetOrCreateContent();
        }

        /// <summary>A page on the screen is platform enabled; a web view loads its source.</summary>
        private void Attach(Element element)
        {
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
            if (element is WebView webView)
            {
                webView.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(WebView.Source))
                        _ = LoadAsync(webView);
                };
                _ = LoadAsync(webView);
            }
        }

        private static IEnumerable<Element> Descendants(Element root)
        {
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                yield return child;
                foreach (var descendant in Descendants(child))
                    yield return descendant;
            }
        }

        /// <summary>The answer to the oldest alert still waiting: its accept button, or its cancel button.</summary>
        public bool AnswerAlert(bool accept)
        {
            var alert = Alerts.FirstOrDefault(a => !a.Answer.Task.IsCompleted);
            return alert != null && alert.Answer.TrySetResult(accept);
        }

        private Task<bool> ShowAlert(Page page, AlertArguments arguments)
        {
            var alert = new Alert(arguments.Title, arguments.Message, arguments.Accept, arguments.Cancel);
            lock (Alerts)
                Alerts.Add(alert);
            // An alert with a single button needs no choice: it is read and closed.
            if (alert.Accept == null)
                alert.Answer.TrySetResult(false);
            return alert.Answer.Task;
        }

        private async Task LoadAsync(WebView webView)
        {
            if (webView.Source is not UrlWebViewSource { Url: string url })
                return;
            using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            for (int hop = 0; hop < 10; hop++)
            {
                lock (WebNavigations)
                    WebNavigations.Add(url);
                if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    Navigated(webView, url, WebNavigationResult.Success);
                    return;
                }
                HttpResponseMessage response;
                try
                {
                    response = await client.GetAsync(url);
                }
                catch (HttpRequestException)
                {
                    Navigated(webView, url, WebNavigationResult.Failure);
                    return;
                }
                if (response.Headers.Location is Uri next)
                {
                    url = new Uri(new Uri(url), next).ToString();
                    continue;
                }
                Navigated(webView, url, response.IsSuccessStatusCode ? WebNavigationResult.Success : WebNavigationResult.Failure);
                // A page that asks to be refreshed is loaded again after its delay while it is shown.
                var refresh = RefreshPattern().Match(await response.Content.ReadAsStringAsync());
                if (refresh.Success)
                {
                    var shown = webView.Source;
                    await Task.Delay(TimeSpan.FromSeconds(int.Parse(refresh.Groups[1].Value)));
                    if (webView.Source == shown && webView.Parent != null && Window?.Page is Shell shell && shell.CurrentPage == webView.Parent)
                        await LoadAsync(webView);
                }
                return;
            }
        }

        private static void Navigated(WebView webView, string url, WebNavigationResult result) =>
            ((IWebViewController)webView).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, webView.Source, url, result));

        [GeneratedRegex("http-equiv=\"refresh\" content=\"(\\d+)\"", RegexOptions.IgnoreCase)]
        private static partial Regex RefreshPattern();

        /// <summary>The app's services, with the screen's alert service beside them.</summary>
        private sealed class Services(IServiceProvider inner, Phone phone) : IServiceProvider, IKeyedServiceProvider
        {
            private const string AlertKey = "Microsoft.Maui.Controls.DisplayAlert";

            public object? GetService(Type serviceType) => inner.GetService(serviceType);

            public object? GetKeyedService(Type serviceType, object? serviceKey) =>
                AlertKey.Equals(serviceKey) && serviceType == typeof(Func<Page, AlertArguments, Task<bool>>)
                    ? new Func<Page, AlertArguments, Task<bool>>(phone.ShowAlert)
                    : (inner as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

            public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
                GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} for {serviceKey}.");
        }
    }
}
