// Stands in for Xamarin.Essentials FilePicker, MediaPicker, Email and Launcher: each asks the host
// through HostBridge; an unset hook means the user cancelled.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// File picking, photo picking, mail and file opening are each handed to a HostBridge hook. An
    /// empty path from a picker also gives null. When the mail or launcher hook is unset, the task
    /// completes at once and nothing is composed or opened. OpenReadAsync opens the file at
    /// FullPath directly.
    /// </summary>
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }

        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");

        public bool Equals(DevicePlatform other) => name == other.name;
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => name == null ? 0 : name.GetHashCode();
        public override string ToString() => name ?? string.Empty;
    }

    public class FilePickerFileType
    {
        // The host's picker shows every file; the types are not used to filter.
        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes) { }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }

        public FilePickerFileType FileTypes { get; set; }
    }

    public class FileBase
    {
        public FileBase(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath) { }
    }

    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath, string contentType) : base(fullPath) => ContentType = contentType;

        public string ContentType { get; }
    }

    public static class FilePicker
    {
        public static async Task<FileResult> PickAsync(PickOptions options = null)
        {
            if (HostBridge.PickFile == null)
                return null;
            string path = await HostBridge.PickFile(options?.PickerTitle ?? "file");
            return string.IsNullOrEmpty(path) ? null : new FileResult(path);
        }
    }

    public static class MediaPicker
    {
        public static async Task<FileResult> PickPhotoAsync()
        {
            if (HostBridge.PickFile == null)
                return null;
            string path = await HostBridge.PickFile("photo");
            return string.IsNullOrEmpty(path) ? null : new FileResult(path);
        }
    }

    public enum EmailBodyFormat
    {
        PlainText,
        Html
    }

    public class EmailAttachment : FileBase
    {
        public EmailAttachment(string fullPath) : base(fullPath) { }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public EmailBodyFormat BodyFormat { get; set; }

        public List<string> To { get; set; } = new List<string>();

        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
            => HostBridge.ComposeEmail == null ? Task.CompletedTask : HostBridge.ComposeEmail(message);
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        public static Task OpenAsync(OpenFileRequest request)
            => HostBridge.OpenFile == null ? Task.CompletedTask : HostBridge.OpenFile(request.File.FullPath);
    }
}
