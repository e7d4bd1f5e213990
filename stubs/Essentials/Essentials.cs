// Stand-in for the device side of Xamarin.Essentials: only the members the app calls.
// Preferences and SecureStorage are kept in JSON files under LIVEMEETINGS_DATA_DIR
// (default ~/.livemeetings), so they last between runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    internal static class DeviceStore
    {
        private static readonly object Gate = new object();

        public static string Folder =>
            Environment.GetEnvironmentVariable("LIVEMEETINGS_DATA_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".livemeetings");

        public static string Read(string file, string key)
        {
            lock (Gate)
            {
                return Load(file).TryGetValue(key, out var value) ? value : null;
            }
        }

        public static bool Write(string file, string key, string value)
        {
            lock (Gate)
            {
                var values = Load(file);
                bool had = values.ContainsKey(key);
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }
                Directory.CreateDirectory(Folder);
                File.WriteAllText(Path.Combine(Folder, file), JsonConvert.SerializeObject(values));
                return had;
            }
        }

        private static Dictionary<string, string> Load(string file)
        {
            var path = Path.Combine(Folder, file);
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }
    }

    public static class Preferences
    {
        public static string Get(string key, string defaultValue) => DeviceStore.Read("preferences.json", key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue) => bool.TryParse(DeviceStore.Read("preferences.json", key), out var value) ? value : defaultValue;

        public static void Set(string key, string value) => DeviceStore.Write("preferences.json", key, value);

        public static void Set(string key, bool value) => DeviceStore.Write("preferences.json", key, value.ToString());
    }

    public static class SecureStorage
    {
        /// <summary>
        /// In this stub values are read from a plain JSON file, while Xamarin.Essentials keeps them
        /// in the platform's encrypted key store.
        /// </summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(DeviceStore.Read("securestorage.json", key));

        public static Task SetAsync(string key, string value)
        {
            DeviceStore.Write("securestorage.json", key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => DeviceStore.Write("securestorage.json", key, null);
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        /// <summary>
        /// This stub always reports Internet, whereas Xamarin.Essentials reports the device's
        /// actual network state.
        /// </summary>
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public abstract class BasePermission { }
        public class Camera : BasePermission { }
        public class Microphone : BasePermission { }
        public class ContactsRead : BasePermission { }

        /// <summary>
        /// This stub answers Granted for every permission without asking, unlike
        /// Xamarin.Essentials, which checks with the platform.
        /// </summary>
        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);

        public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
    }

    public static class Share
    {
        /// <summary>The text handed to the device's share sheet last; the sheet is printed.</summary>
        public static string LastText { get; private set; }

        public static Task RequestAsync(string text)
        {
            LastText = text;
            Console.WriteLine("SHARE: " + text);
            return Task.CompletedTask;
        }
    }

    public class FileResult
    {
        public FileResult(string fullPath) { FullPath = fullPath; }

        public string FullPath { get; }
    }

    public static class MediaPicker
    {
        /// <summary>The photo "picked" is the file LIVEMEETINGS_PHOTO names; none is picked without it.</summary>
        public static bool IsCaptureSupported => true;

        public static Task<FileResult> PickPhotoAsync()
        {
            var path = Environment.GetEnvironmentVariable("LIVEMEETINGS_PHOTO");
            return Task.FromResult(string.IsNullOrEmpty(path) ? null : new FileResult(path));
        }
    }
}
