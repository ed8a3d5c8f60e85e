/*
 * Android platform services for the app. It owns the Bluetooth and serial port managers, answers
 * storage permission checks, and provides a temp folder, file helpers and a simple folder browser.
 * The browser starts from the app's external media folders and keeps them in listDrives. It tracks
 * navigation with listHistory as a stack whose last entry is the current folder, while listFolders
 * holds the subfolders of the latest listing so a later call can pick one by index. Callers use
 * EnumerateDrives, then EnumerateDriveItems, before the index and back-navigation methods. Most
 * methods swallow exceptions and return null, an empty string or false instead.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;
using NORDELIX;
using NORDELIX.Com;
using NORDELIX.DL;
using NORDELIX.Sys;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace NORDELIX.Soft.App.Droid
{
    public class SubControl : ISubControl
    {

        #region Fields

        private BluetoothManagerDroid bluetoothmanager;
        private SerialPortManagerDroid serialportmanager;
        /// <summary>
        /// Drives from the last EnumerateDrives call, in display order. Each FileItemInfo.Index
        /// equals its position in this list.
        /// </summary>
        private List<FileItemInfo> listDrives;
        /// <summary>
        /// Subfolders of the folder listed most recently, refilled by each listing.
        /// EnumerateDirectoryItems(int) indexes into it.
        /// </summary>
        private List<string> listFolders;
        /// <summary>
        /// Visited folders, drive root first. The last entry is the current folder.
        /// </summary>
        private List<string> listHistory;
        private List<string> listFiles;
        /// <summary>
        /// Drive chosen by EnumerateDriveItems. It is null before that call and after
        /// EnumerateDrives.
        /// </summary>
        private FileItemInfo currentDrive = null;

        #endregion

        #region Constructors

        public SubControl()
        {
            bluetoothmanager = new BluetoothManagerDroid();
            serialportmanager = new SerialPortManagerDroid();
            listDrives = new List<FileItemInfo>();
            listFolders = new List<string>();
            listHistory = new List<string>();
            listFiles = new List<string>();
        }

        #endregion
        #region Properties

        public string OperationSystemName()
        {
            return "Android";
        }

        public BluetoothManager BluetoothManager
        {
            get => bluetoothmanager;
        }

        public SerialPortManager SerialPortManager
        {
            get => serialportmanager;
        }

        /// <summary>
        /// From Android 13 on, Granted is returned without checking or asking. Below that, the
        /// permission is requested only when it is not already granted.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestStorageReadPermission()
        {
            if (DeviceInfo.Version.Major >= 13)
                return PermissionStatus.Granted;
            var status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
            if (status != PermissionStatus.Granted)
                status = await Permissions.RequestAsync<Permissions.StorageRead>();
            return status;
        }

        /// <summary>
        /// Same rule as the read check, applied to write access.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestStorageWritePermission()
        {
            if (DeviceInfo.Version.Major >= 13)
                return PermissionStatus.Granted;
            var status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
            if (status != PermissionStatus.Granted)
                status = await Permissions.RequestAsync<Permissions.StorageWrite>();
            return status;
        }

        /// <summary>
        /// No runtime permission is requested, so the result is always Granted.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestTcpIpPermission()
        {
            var status = await Task.FromResult(PermissionStatus.Granted);
            return status;
        }

        public void OpenDefaultDataFolder()
        {
            try
            {
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns an app-specific Temp folder under the external files directory and creates it on
        /// first use. The result is an empty string when external storage is unavailable or any
        /// step throws, so callers must handle an empty string.
        /// </summary>
        public string GetTempPath()
        {
            try
            {
                Context context = Android.App.Application.Context; ;
                Java.IO.File external_files_dir = context.GetExternalFilesDir("");
                if (external_files_dir == null) return ""; // Error. The SD card is not currently mounted
                string path = Path.Combine(external_files_dir.AbsolutePath, "Temp");
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return path;
            }
            catch
            {
                return "";
            }
        }

        public LogFile CreateReadDataLogFile(string filename)
        {
            try
            {
                string path = GetTempPath();
                // If GetTempPath returned an empty string, Path.Combine yields the bare file name.
                path = Path.Combine(path, filename);
                LogFile file = new LogFileStream()
                {
                    FileName = path
                };
                return file;
            }
            catch
            {
                return null;
            }
        }

        public void DeleteFile(string path)
        {
            try
            {
                // A missing file is not an error, and a failed delete is ignored.
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch
            {
            }
        }

        #endregion
        #region File Browser
        public void EnumerateDrives(Action<FileItemInfo> AOnDriveFound)
        {
            // Clears the previous drive list and selection, so indexes from an earlier listing are
            // no longer valid.
            currentDrive = null;
            listDrives.Clear();
// External Private folder (internal memory from which an App can read and write its own files) 
            EnumerateDrives("media", AOnDriveFound);
        }

        /// <summary>
        /// AFolder can be "files" for external files directory, or "media" for External Media folder.
        /// Managed files are READ ONLY from the files directory, so do not use for management purposes.
        /// There is only a maximum of two folders in the Docs location or External App files.
        /// However the Media folder can be the actual external folder for the App, different from Docs
        /// Kindle gives /storage/sdcard in media folder, but is the same as DOCS Folder
        /// Note that the emulated folder is phisically a device, but considered as internal memory and is unremovable.
        /// The device will use "/storage/emulated/0" for the emulated device.
        /// </summary>
        /// <param name="AFolder"></param>
        /// <param name="AOnDriveFound"></param>
        private void EnumerateDrives(string AFolder, Action<FileItemInfo> AOnDriveFound)
        {
            try
            {
                // Builds the relative app folder used to shorten display paths. With package a.b.c
                // and folder media it becomes Android/media/a.b.c.
                string publicfolder = AppInfo.PackageName;
                publicfolder = Path.Combine(AFolder, publicfolder);
                publicfolder = Path.Combine("Android", publicfolder);
                int NUM1 = 0;
                int NUM2 = 0;
                global::Android.Content.Context context = global::Android.App.Application.Context;
                Java.IO.File[] xdirs = null;
                // Only files and media are recognised. Any other value leaves xdirs null, so no
                // drive is found and the callback is never called.
                if (AFolder == "files")
                    xdirs = context.GetExternalFilesDirs("");
                if (AFolder == "media")
                    xdirs = context.GetExternalMediaDirs();
                if (xdirs != null)
                    foreach (Java.IO.File dir in xdirs)
                    {
// Name of device. Use public folder from package to obtain the files of other Apps
                        string path = dir.AbsolutePath;
                        // Index is provisional. It is rewritten after all drives are collected,
                        // because external drives are inserted at the front.
                        FileItemInfo item = new FileItemInfo() { Index = listDrives.Count, FullName = path, Kind = FileItemKind.Drive };
// Emulated device
                        if (path.StartsWith("/storage/emulated/0/"))
                        {
                            listDrives.Add(item);
                            NUM1++;
                            // The first drive of each kind has no number; the second gets " 2",
                            // the third " 3", and so on.
                            item.DisplayName = Localization.Text(IDS.FILEBROWSER_INTERNALCARD, true, "") + (NUM1 > 1 ? " " + NUM1.ToString() : "");
                            // Example: /storage/emulated/0/Android/media/a.b.c keeps only
                            // Android/media/a.b.c once the 20-character prefix is removed.
                            path = path.Substring(20, path.Length - 20);
                            item.DisplayPath = path.TrimEnd(Path.DirectorySeparatorChar);
                        }
                        else // External devices (and fake emulated for first time users)
                        {
                            // External drives go to the front, so they are listed before internal
                            // memory, and each later external drive goes ahead of earlier ones.
                            if (listDrives.Count == 0)
                                listDrives.Add(item);
                            else
                                listDrives.Insert(0, item);
                            NUM2++;
                            item.DisplayName = Localization.Text(IDS.FILEBROWSER_EXTERNALMEDIA, true, "") + (NUM2 > 1 ? " " + NUM2.ToString() : "");
// Scrap pointless prefixes
// remove leading /storage from takes /storage/emulated/0/Android/.. to /emulated/0/Android/..)
                            if (path.StartsWith("/storage/"))
                                path = path.Substring(9, path.Length - 9);
// Scrap cruft at end - show same path for all devices, - some android 13,14 long key folder instead...
                            if (path.EndsWith(publicfolder))
                                path = publicfolder;
                            item.DisplayPath = path.TrimEnd(Path.DirectorySeparatorChar);
                        }
                    }
                // Indexes now match list positions, which DriveRootDir and EnumerateDriveItems
                // rely on. The callback runs only after every drive is collected, so an exception
                // above leaves the list partial and skips all callbacks.
                for (int i = 0; i < listDrives.Count; i++)
                {
                    FileItemInfo item = listDrives[i];
                    item.Index = i;
                    AOnDriveFound?.Invoke(item);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Return the absolute path of the selected drive in the drives list
        /// </summary>
        /// <param name="AIndex"></param>
        /// <returns></returns>
        public string DriveRootDir(int AIndex)
        {
            try
            {
                // An out-of-range index gives an empty string.
                if (AIndex >= 0 && AIndex < listDrives.Count)
                    return listDrives[AIndex].FullName;
            }
            catch
            {
            }
            return "";
        }
        /// <summary>
        /// Selects a drive, lists its subfolders and then its files, and restarts the history with
        /// the drive root as its only entry. Returns null when the index is out of range.
        /// </summary>
        public FileItemInfo EnumerateDriveItems(int AIndex, List<string> AFileTypes, Action<FileItemInfo> AOnItemFound)
        {
            currentDrive = null;
            listHistory.Clear();
            try
            {
                if (AIndex >= 0 && AIndex < listDrives.Count)
                {
                    currentDrive = listDrives[AIndex];
                    string folder = currentDrive.FullName;
                    EnumerateDirectories(folder, AOnItemFound);
                    EnumerateFiles(folder, AFileTypes, AOnItemFound);
                    // The root is added only after both listings succeed, so a failure leaves the
                    // history empty while currentDrive is already set.
                    listHistory.Add(folder);
                }
            }
            catch
            {
            }
            return currentDrive;
        }

        public FileItemInfo CurrentDrive() => currentDrive;
        private string CurrentDriveDisplayName() => currentDrive != null ? currentDrive.DisplayName : "";

        /// <summary>
        /// AIndex refers to listFolders from the latest listing. The folder is read before
        /// EnumerateDirectories refills that list, then pushed onto the history.
        /// </summary>
        public FileItemInfo EnumerateDirectoryItems(int AIndex, List<string> AFileTypes, Action<FileItemInfo> AOnItemFound)
        {
            try
            {
                if (AIndex >= 0 && AIndex < listFolders.Count)
                {
                    var folder = listFolders[AIndex];
                    EnumerateDirectories(folder, AOnItemFound);
                    EnumerateFiles(folder, AFileTypes, AOnItemFound);
                    listHistory.Add(folder);
                    FileItemInfo item = new FileItemInfo()
                    {
                        Kind = FileItemKind.Directory,
                        Index = AIndex,
                        FullName = folder,
                        DisplayName = Path.GetFileName(folder),
                    };
                    return item;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Lists a folder passed in directly and pushes it onto the history. Nothing is
        /// range-checked, and the same dir is returned even if listing failed.
        /// </summary>
        public FileItemInfo EnumerateDirectoryItems(FileItemInfo dir, List<string> AFileTypes, Action<FileItemInfo> AOnItemFound)
        {
            try
            {
                EnumerateDirectories(dir.FullName, AOnItemFound);
                EnumerateFiles(dir.FullName, AFileTypes, AOnItemFound);
                listHistory.Add(dir.FullName);
            }
            catch
            {
            }
            return dir;
        }

        private void EnumerateDirectories(string AFolder, Action<FileItemInfo> AOnItemFound)
        {
            listFolders.Clear();
            // An empty folder name clears listFolders without listing anything.
            if (AFolder != "")
            {
                var list = Directory.EnumerateDirectories(AFolder);
                foreach (string child in list)
                {
                    listFolders.Add(child);
                    FileItemInfo item = new FileItemInfo()
                    {
                        Kind = FileItemKind.Directory,
                        Index = listFolders.Count - 1,
                        FullName = child,
                        DisplayName = Path.GetFileName(child),
                    };
                    AOnItemFound?.Invoke(item);
                }
            }
        }
        private void EnumerateFiles(string AFolder, List<string> AFileTypes, Action<FileItemInfo> AOnItemFound)
        {
            listFiles.Clear();
            var list = Directory.EnumerateFiles(AFolder);
            foreach (string file in list)
            {
                bool hastype;
                // Extensions are compared case-insensitively and include the dot, so a.PDF matches
                // .pdf. A null list accepts every file, while an empty list accepts none.
                if (AFileTypes != null)
                {
                    hastype = false;
                    string type;
                    foreach (string filetype in AFileTypes)
                    {
                        type = Path.GetExtension(file); // get extension
                        hastype |= string.Compare(type, filetype, true) == 0;
                    }
                }
                else
                    hastype = true;
                if (hastype)
                {
                    listFiles.Add(file);
                    FileItemInfo item = new FileItemInfo()
                    {
                        Kind = FileItemKind.File,
                        Index = listFolders.Count - 1,
                        FullName = file,
                        DisplayName = Path.GetFileName(file),
                    };
                    AOnItemFound?.Invoke(item);
                }
            }
        }

        // This enumerates the current directory again, usefull if mounting something on the current folder
        public FileItemInfo EnumerateCurrentDirectory(List<string> AFileTypes, Action<FileItemInfo> AOnItemFound)
        {
            try
            {
                // Lists the top of the history again without changing it. Returns null when
                // nothing has been visited.
                var folder = listHistory.Count > 0 ? listHistory[listHistory.Count - 1] : null;
                if (folder != null)
                {
                    EnumerateDirectories(folder, AOnItemFound);
                    EnumerateFiles(folder, AFileTypes, AOnItemFound);
                    FileItemInfo item = new FileItemInfo()
                    {
                        Kind = FileItemKind.Directory,
                        Index = -1,
                        FullName = folder,
                        DisplayName = Path.GetFileName(folder),
                    };
                    return item;
                }
            }
            catch
            {
            }
            return null;
        }

        public string CurrentDirectory()
        {
            try
            {
                var folder = listHistory.Count > 0 ? listHistory[listHistory.Count - 1] : "";
                return folder;
            }
            catch
            {
            }
            return "";
        }

        public FileItemInfo EnumeratePreviousDirectory(List<string> AFileTypes, Action<FileItemInfo> AOnItemFound)
        {
            try
            {
                // Worked case: history [root, A, B] lists A and pops B, leaving [root, A]. With
                // only [root] the root is listed again and kept. An empty history returns null.
                string folder = listHistory.Count >= 2 ? listHistory[listHistory.Count - 2] : listHistory.Count == 1 ? listHistory[0] : null;
                if (folder != null)
                {
                    EnumerateDirectories(folder, AOnItemFound);
                    EnumerateFiles(folder, AFileTypes, AOnItemFound);
                    // The removal follows the listings, so the history is unchanged if a listing
                    // throws.
                    if(listHistory.Count >= 2)
                        listHistory.RemoveAt(listHistory.Count - 1);
                    FileItemInfo item = new FileItemInfo()
                    {
                        Kind = FileItemKind.Directory,
                        Index = -1,
                        FullName = folder,
                        DisplayName = Path.GetFileName(folder),
                    };
                    return item;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// True when the next back step would land on the drive root, for example with history
        /// [root, A]. It is also true for a null or shorter history.
        /// </summary>
        public bool PreviousDirectoryIsRoot() => listHistory == null || listHistory.Count <= 2;

        public string PreviousDirectoryDisplayName()
        {
            try
            {
                // Names the folder a back step would open. At two or fewer entries that folder is
                // the root, so the drive's display name is used.
                var folder = listHistory.Count > 2 ? Path.GetFileName(listHistory[listHistory.Count - 2]) : CurrentDriveDisplayName();
                return folder;
            }
            catch
            {
            }
            return "";
        }

        public FileItemInfo CreateDirectory(string path)
        {
            try
            {
                // Also succeeds for a folder that already exists. Null is returned only when the
                // folder is still missing or an exception occurs.
                Directory.CreateDirectory(path);
                if (Directory.Exists(path))
                {
                    FileItemInfo item = new FileItemInfo()
                    {
                        Kind = FileItemKind.Directory,
                        Index = -1,
                        FullName = path,
                        DisplayName = Path.GetFileName(path),
                    };
                    return item;
                }
            }
            catch
            {
            }
            return null;
        }
        #endregion
        #region Input/OutpuStreams
        public NORDELIX.DL.IOUtils.File FileOpenRead(string AFileName)
        {
            try
            {
                // Reading uses the plain file class, so closing it does not trigger a media scan.
                NORDELIX.DL.IOUtils.File file = new NORDELIX.DL.IOUtils.File();
                return file.OpenRead(AFileName) ? file : null;
            }
            catch
            {
                return null;
            }
        }

        public NORDELIX.DL.IOUtils.File FileOpenWrite(string AFileName)
        {
            try
            {
                // The parent folder is created first. A failure here is ignored and left to
                // OpenWrite.
                string dir = Path.GetDirectoryName(AFileName);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
            }
            catch
            {
            }
            try
            { 
                // FileDroid is used so the written file is handed to the media scanner when it is
                // closed.
                FileDroid file = new FileDroid();
                return file.OpenWrite(AFileName) ? file : null;
            }
            catch
            {
                return null;
            }
        }

        #endregion
        #region Dialogs


        public void SaveFileDialogExecute(FileDialogParameters AParams)
        {
            // Returns at once. The outcome arrives later through AParams.OnClosed with a null
            // sender.
            SaveFileDialogExecuteAsync(AParams);
        }
        private async void SaveFileDialogExecuteAsync(FileDialogParameters AParams)
        {
            var result = new FileDialogResultEventArgs();
            try
            {
                // The picker chooses an existing file. Cancelling yields null, which leaves the
                // result as constructed.
                var filePicker = await FilePicker.PickAsync();
                if (filePicker != null)
                {
                    result.Result = true;
                    // Folder receives the picked file's full path, not only its directory.
                    result.Folder = filePicker.FullPath;
                    result.FileName = filePicker.FileName;
                }
            }
            catch (Exception E)
            {
                System.Diagnostics.Debug.WriteLine(E.Message);
                result.Result = false;
                // On failure, FileName carries the exception message.
                result.FileName = E.Message;
            }
            AParams.OnClosed?.Invoke(null, result);
        }

        public bool CopyFile(string source, string dest)
        {
            try
            {
                // Paths that are equal when case is ignored count as the same file, so nothing is
                // copied and true is returned. Otherwise an existing destination is overwritten.
                if (string.Compare(source, dest, StringComparison.OrdinalIgnoreCase) != 0) // not same
                {
                    System.IO.File.Copy(source, dest, true);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The Android subclass is returned, so a closed PDF is indexed by the media scanner.
        /// </summary>
        public PdfFile CreatePdfFile(string path) => new PdfFileDroid(path);

        public Stream OpenPictureStream(string path)
        {
            try
            {
                NORDELIX.DL.IOUtils.File file = new NORDELIX.DL.IOUtils.File(path);
                return file.OpenPictureStream();
            }
            catch
            {
                return null;
            }
        }

        public string[] ReadTextFile(string path)
        {
            try
            {
                return System.IO.File.ReadAllLines(path);
            }
            catch
            {
                // An unreadable file yields an empty array, not null.
                return Array.Empty<string>();
            }
        }
        #endregion
        #region Serial Port

        #endregion Serial Port

    }
}
