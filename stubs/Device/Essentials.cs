// Stand-in for the phone's Essentials: preferences, secure storage and files kept in the phone's
// data folder (so a restart keeps the session, the secure-storage key and the local database),
// the network state, the share sheet, the launcher and the file picker, each recording what the
// app asked of it.
using System.Globalization;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace Device
{
    /// <summary>String values in a JSON file of the data folder.</summary>
    public class FileStore
    {
        private readonly string path;
        private readonly Dictionary<string, string> values;

        public FileStore(string path)
        {
            this.path = path;
            values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))! : new();
        }

        public string? Get(string key)
        {
            lock (values)
                return values.TryGetValue(key, out var value) ? value : null;
        }

        public void Set(string key, string? value)
        {
            lock (values)
            {
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                File.WriteAllText(path, JsonSerializer.Serialize(values));
            }
        }

        public void Clear()
        {
            lock (values)
            {
                values.Clear();
                File.WriteAllText(path, "{}");
            }
        }
    }

    public class DevicePreferences(FileStore store) : IPreferences
    {
        private static string Key(string key, string? sharedName) => sharedName == null ? key : sharedName + "/" + key;

        public bool ContainsKey(string key, string? sharedName = null) => store.Get(Key(key, sharedName)) != null;

        public void Remove(string key, string? sharedName = null) => store.Set(Key(key, sharedName), null);

        /// <summary>
        /// Clears every key whatever shared name is given, unlike MAUI, where a shared name clears
        /// only that container.
        /// </summary>
        public void Clear(string? sharedName = null) => store.Clear();

        public void Set<T>(string key, T value, string? sharedName = null) =>
            store.Set(Key(key, sharedName), value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture));

        public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
            store.Get(Key(key, sharedName)) is string text ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
    }

    /// <summary>
    /// Keeps values as plain text in a JSON file, where MAUI's secure storage goes through the
    /// platform's keychain or keystore.
    /// </summary>
    public class DeviceSecureStorage(FileStore store) : ISecureStorage
    {
        public Task<string?> GetAsync(string key) => Task.FromResult(store.Get(key));

        public Task SetAsync(string key, string value)
        {
            store.Set(key, value);
            return Task.CompletedTask;
        }

        public bool Remove(string key)
        {
            bool had = store.Get(key) != null;
            store.Set(key, null);
            return had;
        }

        public void RemoveAll() => store.Clear();
    }

    public class DeviceFileSystem(string dataFolder) : IFileSystem
    {
        public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataFolder, "app")).FullName;

        public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataFolder, "cache")).FullName;

        public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new FileNotFoundException("The app ships no package file.", filename);

        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(false);
    }

    public class DeviceConnectivity : IConnectivity
    {
        private NetworkAccess access = NetworkAccess.Internet;

        public NetworkAccess NetworkAccess
        {
            get => access;
            set
            {
                access = value;
                ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(value, ConnectionProfiles));
            }
        }

        public IEnumerable<ConnectionProfile> ConnectionProfiles => access == NetworkAccess.Internet ? new[] { ConnectionProfile.WiFi } : Array.Empty<ConnectionProfile>();

        public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;
    }

    public class DeviceShare : IShare
    {
        /// <summary>The texts handed to the share sheet, in order.</summary>
        public List<ShareTextRequest> Shared { get; } = new();

        public Task RequestAsync(ShareTextRequest request)
        {
            Shared.Add(request);
            return Task.CompletedTask;
        }

        /// <summary>
        /// File shares do nothing and are not recorded, unlike MAUI, which shows the share sheet.
        /// </summary>
        public Task RequestAsync(ShareFileRequest request) => Task.CompletedTask;

        public Task RequestAsync(ShareMultipleFilesRequest request) => Task.CompletedTask;
    }

    public class DeviceLauncher : ILauncher
    {
        /// <summary>The addresses opened, in order.</summary>
        public List<Uri> Opened { get; } = new();

        /// <summary>
        /// Every address counts as openable here, whereas MAUI asks the platform whether an app can
        /// handle it.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

        public Task<bool> OpenAsync(Uri uri)
        {
            Opened.Add(uri);
            return Task.FromResult(true);
        }

        public Task<bool> OpenAsync(OpenFileRequest request) => Task.FromResult(true);

        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    }

    public class DeviceFilePicker : IFilePicker
    {
        /// <summary>The files the user will pick, in order; with none queued the picker is cancelled.</summary>
        public Queue<string> NextPicks { get; } = new();

        public Task<FileResult?> PickAsync(PickOptions? options = null) =>
            Task.FromResult(NextPicks.TryDequeue(out var path) ? new FileResult(path) : null);

        public Task<IEnumerable<FileResult?>> PickMultipleAsync(PickOptions? options = null)
        {
            var picked = NextPicks.Select(p => new FileResult(p)).ToList();
            NextPicks.Clear();
            return Task.FromResult<IEnumerable<FileResult?>>(picked);
        }
    }
}
