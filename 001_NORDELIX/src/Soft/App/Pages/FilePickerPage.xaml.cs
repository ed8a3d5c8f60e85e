/*
 * A page for choosing a file to open, or a folder and name for saving, exporting a PDF or saving
 * text. The constructor takes save mode and an extension filter from the page id, then has the
 * sub-control enumerate drives; each drive found reaches DriveFound, which moves to the main
 * thread and fills the picker. Choosing a drive, tapping a drive or directory, or going back
 * clears the list and enumerates again; items come in through FileItemFound, and the returned item
 * becomes selectedfile. CheckFileName shows the continue button once a usable choice exists, and
 * Close hands the result of FileName to the caller's handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using NORDELIX.Sys;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using NORDELIX.Cells;

namespace NORDELIX.Soft.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilePickerPage : ContentPage
    {
        MainControl mctrl;
        ProgPageID pageid;
        EventHandler<PageClosedEventArgs> onClosed;
        NordelixCellFileItemInfoGroupedList itemlist;
        public List<String> FileTypes;
        /// <summary>
        /// The drive, directory or file the page currently points at; FileName builds its result
        /// from it, and on save pages a drive or directory entry is the target folder.
        /// </summary>
        FileItemInfo selectedfile;
        bool savemode;


        public FilePickerPage(ProgPageID APageID, EventHandler<PageClosedEventArgs> AOnClosed)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            // Adds the app-wide top padding to the padding the XAML already set.
            Padding = new Thickness(Padding.Left, Padding.Top + AppCore.PageTopPadding, Padding.Right, Padding.Bottom);

            mctrl = MainControl.GetInstance();

            BackgroundColor = AppColor.Background;
            listviewItems.BackgroundColor = AppColor.Background;
            pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;


            pageid = APageID;
            savemode = pageid == ProgPageID.SaveFile || pageid == ProgPageID.SavePdf || pageid == ProgPageID.SaveText;
            onClosed = AOnClosed;

            lHeader.TextColor = AppColor.PageToolbarText;

            // SavePdf is checked before savemode, so the export page gets its own title even
            // though savemode is also true for it.
            lHeader.Text = pageid == ProgPageID.SavePdf ? Localization.Text(IDS.Exportieren) : savemode ? Localization.Text(IDS.Speichern) : Localization.Text(IDS.Oeffnen);

            labelDrives.Margin = new Thickness(0, 10, 0, 0);
            labelDrives.TextColor = AppColor.EditText;
            labelDrives.FontSize = AppCore.DefaultFontSize;
            labelDrives.Text = Localization.Text(IDS.Speicherort);
            pickerDrives.BackgroundColor = AppColor.EditBackground;
            pickerDrives.TextColor = AppColor.EditText;
            pickerDrives.FontSize = AppCore.DefaultFontSize;
            gridCurrentDir.BackgroundColor = AppColor.Background;
            labelCurrentDir.TextColor = AppColor.StaticText;
            BtnCreateDir.IsVisible = savemode;

            labelFileName.TextColor = AppColor.EditText;
            labelFileName.FontSize = AppCore.DefaultFontSize;
            labelFileName.Text = Localization.Text(IDS.Dateiname);
            labelFileName.IsVisible= savemode;
            editFileName.BackgroundColor = AppColor.EditBackground;
            editFileName.TextColor = AppColor.EditText;
            editFileName.IsVisible = savemode;

            // The filter is passed to every enumeration call; any other page id passes null.
            switch (pageid)
            {
                case ProgPageID.OpenFile:
                    FileTypes = new List<string>() { ".nordelix" };
                    break;

                case ProgPageID.SaveFile:
                    FileTypes = new List<string>() { ".nordelix" };
                    break;

                case ProgPageID.SavePdf:
                    FileTypes = new List<string>() { ".pdf" };
                    break;

                case ProgPageID.SaveText:
                    FileTypes = new List<string>() { ".txt" };
                    break;

                default:
                    FileTypes = null;
                    break;
            }

            itemlist = new NordelixCellFileItemInfoGroupedList(false);
            itemlist.InitListView(listviewItems, ListItemTapped);
            btnContinue.IsVisible = false;
            selectedfile = null;
            // Subscribed here, so setting FileName later also runs CheckFileName through this
            // event.
            editFileName.TextChanged += EditFileNameTextChanged;

            // The picker is emptied before subscribing and enumerating, so picker positions start
            // at zero and can match drive indexes; DriveChanged fires when AddDrive sets
            // SelectedIndex.
            pickerDrives.Items.Clear();
            pickerDrives.SelectedIndexChanged += DriveChanged;
            mctrl.SubControl.EnumerateDrives(DriveFound);
        }


        /// <summary>
        /// The enumeration may report drives from another thread, and picker changes must run on
        /// the main thread, so the call is posted there when needed.
        /// </summary>
        void DriveFound(FileItemInfo ADriveInfo)
        {
            if (MainThread.IsMainThread)
            {
                AddDrive(ADriveInfo);
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    AddDrive(ADriveInfo);
                });
            }
        }
        
        void AddDrive(FileItemInfo ADriveInfo)
        {
            // Pads with placeholder entries up to the drive's Index. Example: with 2 entries and a
            // drive whose Index is 4, entries 2, 3 and 4 are added, then entry 4 is overwritten
            // with the drive's text.
            for (int i = pickerDrives.Items.Count; i <= ADriveInfo.Index; i++)
            {
                pickerDrives.Items.Add("?"); // add dmmy item to synchronize picker item indexes with structure indexes
            }
            string item = ADriveInfo.DisplayName;
            // The path is appended only when non-empty, giving "name: path".
            if (ADriveInfo.DisplayPath != "") item += ": " + ADriveInfo.DisplayPath;
            pickerDrives.Items[ADriveInfo.Index] = item;

            // When this drive's index equals the saved one, the picker's last entry is selected,
            // which raises DriveChanged and lists that drive.
            if (ADriveInfo.Index == mctrl.Settings.LastSelectedDriveIndex)
            {
                pickerDrives.SelectedIndex = pickerDrives.Items.Count - 1;
                selectedfile = ADriveInfo;
            }
        }


        /// <summary>
        /// Same main-thread handoff as DriveFound, for items inside a drive or directory.
        /// </summary>
        void FileItemFound(FileItemInfo AFileItemInfo)
        {
            if (MainThread.IsMainThread)
            {
                AddFileItem(AFileItemInfo);
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    AddFileItem(AFileItemInfo);
                });
            }
        }

        void AddFileItem(FileItemInfo AFileItemInfo)
        {
            itemlist.Add(AFileItemInfo);
        }


        /// <summary>
        /// Runs for user choices and for the selection made in AddDrive. A drive root has no
        /// parent, so the back button is hidden; a null result leaves the directory label empty.
        /// </summary>
        void DriveChanged(Object sender, EventArgs e)
        {
            BtnDirBack.IsVisible = false;
            itemlist.Clear();
            selectedfile = mctrl.SubControl.EnumerateDriveItems(pickerDrives.SelectedIndex, FileTypes, FileItemFound);
            labelCurrentDir.Text = selectedfile!=null ? selectedfile.DisplayName : "";
        }

        void ListItemTapped(Object sender, ItemTappedEventArgs e)
        {
            // Only cells of type NordelixCellDataFileItemInfo are expected here. Any other item
            // type makes this cast throw.
            NordelixCellDataFileItemInfo celldata = (NordelixCellDataFileItemInfo)e.Item;
            // Hidden first; CheckFileName at the end decides again from the new selectedfile.
            btnContinue.IsVisible = false;
            if (celldata != null)
            {
                selectedfile = celldata.Info;
                // Drive and directory taps navigate into them and replace selectedfile with what
                // the enumeration returns; a file tap only copies its name into the entry, which
                // raises TextChanged.
                switch (celldata.Info.Kind)
                {
                    case FileItemKind.Drive:
                        BtnDirBack.IsVisible = false;
                        labelCurrentDir.Text = celldata.Info.DisplayName;
                        itemlist.Clear();
                        selectedfile = mctrl.SubControl.EnumerateDriveItems(celldata.Info.Index, FileTypes, FileItemFound);
                        break;

                    case FileItemKind.Directory:
                        BtnDirBack.IsVisible = true;
                        labelCurrentDir.Text = celldata.Info.DisplayName;
                        itemlist.Clear();
                        selectedfile = mctrl.SubControl.EnumerateDirectoryItems(celldata.Info.Index, FileTypes, FileItemFound);
                        break;

                    case FileItemKind.File:
                        editFileName.Text = celldata.Info.DisplayName;
                        break;
                }
            }
            else selectedfile = null;

            CheckFileName();
        }


        void EditFileNameTextChanged(object sender, TextChangedEventArgs e)
        {
            CheckFileName();
        }


        /// <summary>
        /// Button visibility and label are taken from the previous directory, which is the one
        /// listed next.
        /// </summary>
        void BtnDirBackPressed(Object sender, EventArgs e)
        {
            BtnDirBack.IsVisible = !mctrl.SubControl.PreviousDirectoryIsRoot();
            labelCurrentDir.Text = mctrl.SubControl.PreviousDirectoryDisplayName();
            itemlist.Clear();
            selectedfile = mctrl.SubControl.EnumeratePreviousDirectory(FileTypes, FileItemFound);
        }

        
        void CheckFileName()
        {
            // The open page needs a selected file item; save pages only need a non-empty name,
            // whatever is selected.
            btnContinue.IsVisible = pageid == ProgPageID.OpenFile ? selectedfile != null && selectedfile.Kind == FileItemKind.File : !string.IsNullOrEmpty(editFileName.Text);
        }


        /// <summary>
        /// With no handler set nothing happens; the page does not navigate away itself, and the
        /// result text is the current FileName.
        /// </summary>
        void Close(ProgPageResult AResult)
        {
            if (onClosed != null)
            {
                PageClosedEventArgs e = new PageClosedEventArgs() { PageID = pageid, Result = AResult, Text = FileName };
                onClosed(this, e);
            }
        }

        void BtnContinuePressed(Object sender, EventArgs e)
        {
            Close(ProgPageResult.OK);
        }

        void BtnCancelPressed(Object sender, EventArgs e)
        {
            Close(ProgPageResult.Cancel);
        }


        async void BtnCreateDirPressed(Object sender, EventArgs e)
        {
            // DisplayPromptAsync gives null when the prompt is cancelled; the IsNullOrWhiteSpace
            // check below skips that and blank input.
            string folder = await DisplayPromptAsync(Localization.Text(IDS.NeuerOrdner), Localization.Text(IDS.Bezeichnung), Localization.Text(IDS.Ok), Localization.Text(IDS.Abbrechen));
            try
            {
                if (!string.IsNullOrWhiteSpace(folder))
                {
                    folder = folder.Trim();
                    if (MainThread.IsMainThread)
                    {
                        CreateDirectory(folder);
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            CreateDirectory(folder);
                        });
                    }
                }
            }
            catch { }
        }
        
        void CreateDirectory(string folder)
        {
            // The new folder is created under the sub-control's current directory; on a non-null
            // result the page navigates into it and lists its contents.
            string dir = Path.Combine(mctrl.SubControl.CurrentDirectory(), folder);
            FileItemInfo info = mctrl.SubControl.CreateDirectory(dir);
            if (info != null)
            {
                BtnDirBack.IsVisible = true;
                labelCurrentDir.Text = folder;
                itemlist.Clear();
                selectedfile = mctrl.SubControl.EnumerateDirectoryItems(info, FileTypes, FileItemFound);
                CheckFileName();
            }
        }


        // Public API

        public String FileName
        {
            get
            {
                switch (pageid)
                {
                    case ProgPageID.OpenFile:
                        // Open: the full name only when a file item is selected, otherwise an
                        // empty string.
                        return selectedfile == null || selectedfile.Kind != FileItemKind.File ? "" : selectedfile.FullName;

                    case ProgPageID.SaveFile:
                    case ProgPageID.SavePdf:
                    case ProgPageID.SaveText:
                        if (selectedfile != null)
                        {
                            // When a file is selected its directory is used, so tapping an
                            // existing file and keeping its name targets that file's path; a drive
                            // or directory is used as the folder itself. Example: directory
                            // "/docs" and name "a.txt" give "/docs/a.txt"; no extension from
                            // FileTypes is added.
                            string dir = selectedfile.Kind == FileItemKind.File ? Path.GetDirectoryName(selectedfile.FullName) : selectedfile.FullName;
                            if (editFileName.Text != null) return Path.Combine(dir, editFileName.Text);
                        }
                        return "";

                    default:
                        return "";
                }
            }

            // Pre-fills the name entry; the button state is also updated when TextChanged fires.
            set
            {
                editFileName.Text = value;
                CheckFileName();
            }
        }




    }
}
