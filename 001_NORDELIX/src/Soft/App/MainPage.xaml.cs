/*
 * Runs the app's start page: it shows a grid of menu tiles, chosen by what the current logger
 * connection allows, and sends each tap into a chain of modal pages, permission checks and
 * background tasks. Most page openings are guarded by mctrl.Pages.Current: a page is pushed only
 * while it reads Main, and CloseModalPageAndReturnToMainPage sets it back, pops the modal stack
 * and can rebuild the menu. Long device or file work runs in Task.Factory.StartNew behind a
 * ProgressPage kept in pageProgress, and most results come back through BeginInvokeOnMainThread
 * before an alert is shown. Firmware updates run as a numbered step sequence held in
 * BootAssistant, which ContinueBoot advances one step at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using NORDELIX.Sys;
using NORDELIX.DL;
using NORDELIX.DL.Boot;
using NORDELIX.DL.IOUtils;
using NORDELIX.DL.ReadData;
using NORDELIX.Com;
using NORDELIX.Cells;
using NORDELIX.Soft.Logger;
using NORDELIX.Soft.App.EMail;
using NORDELIX.Soft.App.Pages;

namespace NORDELIX.Soft.App
{
  [DesignTimeVisible(false)]
  public partial class MainPage : ContentPage
  {
    #region Attributes

    /// <summary>
    /// The one MainControl instance from GetInstance. It carries the logger manager, settings, page
    /// state, e-mail object and file helpers that nearly every handler below reads or changes.
    /// </summary>
    private readonly MainControl mctrl;

    /// <summary>
    /// Items source of the tile layout. BuildMainMenu clears and refills it, and because the
    /// collection is observable the tiles follow each change without ItemsSource being set again.
    /// </summary>
    private readonly ObservableCollection<MenuButtonData> MainMenuButtons;
    /// <summary>
    /// False shows the app title in the header and true shows the build string.
    /// OnMainBtnInfoClicked flips it and UpdateLayout applies it again.
    /// </summary>
    private bool titlewithbuild;

#pragma warning disable IDE0044 // An Variablen, die als schreibgeschützt deklariert wurden, dürfen nicht geändert werden.
    /// <summary>
    /// The most recent progress page. Each ShowProgressPage or LoadBootFile call replaces it, and
    /// the worker tasks write status text to it, which is why they test it for null before use.
    /// </summary>
    private ProgressPage pageProgress;
#pragma warning restore IDE0044 // An Variablen, die als schreibgeschützt deklariert wurden, dürfen nicht geändert werden.

    /// <summary>
    /// StartDeviceBoot creates a new one for each boot run. It carries the step number, chosen
    /// file, wait and restart flags and the final result between the boot step methods and their
    /// callbacks.
    /// </summary>
    private BootAssistant BootAssistant;

    #endregion

    #region Life Cycle

    public MainPage()
    {
      // The navigation bar is hidden because the page draws its own header toolbar. The extra top
      // padding from AppCore.PageTopPadding is added on top of whatever padding the XAML already
      // set.
      NavigationPage.SetHasNavigationBar(this, false);
      InitializeComponent();

      Padding = new Thickness(Padding.Left, 
        Padding.Top + AppCore.PageTopPadding,
        Padding.Right, Padding.Bottom);

      mctrl = MainControl.GetInstance();

      BackgroundColor = AppColor.Background;
      pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
      lPageHeader.TextColor = AppColor.PageToolbarText;
      pageFooterToolbar.BackgroundColor = AppColor.PageToolbar;
      btnNamePlate.TextColor = AppColor.EditText;
      BtnReconnect.TextColor = AppColor.ButtonText;
      BtnDisconnect.TextColor = AppColor.ButtonText;
      BtnEject.TextColor = AppColor.ButtonText;

      MainMenuButtons = new ObservableCollection<MenuButtonData>();

      // UpdateLayout fills MainMenuButtons before the template and source are attached, so the
      // layout first renders with the full, captioned tile set.
      UpdateLayout();
      loMainButtonMenu.ItemTemplate = MainMenuButtonTemplate();
      loMainButtonMenu.ItemsSource = MainMenuButtons;

      // With the page as its own binding context, bindings declared in the XAML resolve against
      // this page's public members.
      this.BindingContext = this;
    }


    /// <summary>
    /// The template factory runs once for each menu item and builds a square Frame whose size
    /// follows the shorter display side in device-independent units. For example, 1080×1920 pixels
    /// at density 3 gives a short side of 360, minus 100 is 260, halved is 130, which is inside the
    /// clamp. That makes tiles 130 wide and high, with a symbol 52 high and a title font of 19.5.
    /// Taking the shorter side keeps the tile size the same in portrait and landscape.
    /// </summary>
    public DataTemplate MainMenuButtonTemplate()
    {
      return new DataTemplate(() =>
      {
        // the layout of the newxt entry
        FlexLayout layout = new FlexLayout()
        {
          Direction = FlexDirection.Column,
          Padding = 0.0
        };

        // the button width is related to the shorter screen extension
        double width = Math.Min(DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density, 
          DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density);
        // A short side of 800 gives 350, which is cut to 250. A short side of 300 gives 100, which
        // is raised to 120.
        width = width - 100.0;
        width = width / 2.0;
        width = Math.Max(width, 120.0);
        width = Math.Min(width, 250.0);

        // the symbol
        Image image = new Image();
        // Symbol and Title are bound by property name to the MenuButtonData item. The item's Text
        // property is not bound by this template.
        image.SetBinding(Image.SourceProperty, "Symbol");
        image.HeightRequest = width / 2.5;
        layout.Children.Add(image);

        // and the button title
        Label title = new Label()
        {
          Margin = new Thickness(0.0, 8.0),
          FontSize = width * 0.15,
          TextColor = AppColor.MainMenuBtnTitle,
          VerticalTextAlignment = TextAlignment.Start,
          HorizontalTextAlignment = TextAlignment.Center          
        };
        title.SetBinding(Label.TextProperty, "Title");
        layout.Children.Add(title);

        // the button frame with round corners and the tap event handler
        Frame frame = new Frame()
        {
          BackgroundColor = Color.Transparent,
          BorderColor = Color.Transparent,
          Margin = 5.0,
          CornerRadius = 15.0f,
          WidthRequest = width,
          HeightRequest = width,
          HorizontalOptions = LayoutOptions.Center,
          Content = layout
        };
        // Each frame gets its own single-tap recognizer. OnMainMenuButtonTapped relies on the
        // sender being this Frame, whose BindingContext is the menu item it shows.
        var gestureRecognizer = new TapGestureRecognizer
        {
          NumberOfTapsRequired = 1
        };
        gestureRecognizer.Tapped += OnMainMenuButtonTapped;
        frame.GestureRecognizers.Add(gestureRecognizer);
        return frame;
      });
    }


    /// <summary>
    /// Rebuilds the tile list from scratch out of the LoggerManager capability flags, so tiles
    /// appear and vanish as the connection changes. The order is fixed by the order of the checks.
    /// The SendToDevice tile appears when at least one of configuration, extension or boot transfer
    /// is possible. Captions are set at the end because new items start without a title or text.
    /// </summary>
    private void BuildMainMenu()
    {
      MainMenuButtons.Clear();

      if (mctrl.LoggerManager.Connectable)
      {
        MainMenuButtons.Add(new MenuButtonData(MainMenuButtonID.Connect, "Connect128.png"));
      }

      if (mctrl.LoggerManager.Loadable)
      {
        MainMenuButtons.Add(new MenuButtonData(MainMenuButtonID.OpenFile, "LoadFile128.png"));
      }

      if (mctrl.LoggerManager.Readable)
      {
        MainMenuButtons.Add(new MenuButtonData(MainMenuButtonID.ReadData, "ReadData128.png"));
      }

      if (mctrl.LoggerManager.Configurable)
      {
        MainMenuButtons.Add(new MenuButtonData(MainMenuButtonID.Config, "Restart128.png"));
      }

      if (mctrl.LoggerManager.Evaluable)
      {
        MainMenuButtons.Add(new MenuButtonData(MainMenuButtonID.Evaluation, "Evaluation128.png"));
      }

      if (mctrl.LoggerManager.Monitorable)
      {
        MainMenuButtons.Add(new MenuButtonData(MainMenuButtonID.Online, "Online128.png"));
      }

      if (mctrl.LoggerManager.Testable)
      {
        MainMenuButtons.Add(new MenuButtonData(MainMenuButtonID.DORREVAN, "DORREVAN128.png"));
      }

      if (mctrl.LoggerManager.Saveable)
      {
        MainMenuButtons.Add(new MenuButtonData(MainMenuButtonID.SaveFile, "SaveFile128.png"));
      }

      if (mctrl.LoggerManager.Mailable)
      {
        MainMenuButtons.Add(new MenuButtonData(MainMenuButtonID.EMail, "Upload128.png"));
      }

      // SendToDeviceModes builds a new list on every read. Only its count matters here.
      if (SendToDeviceModes.Count > 0)
      {
        MainMenuButtons.Add(new MenuButtonData(MainMenuButtonID.SendToDevice, "Boot128.png"));
      }

      if (mctrl.LoggerManager.Logable)
      {
        MainMenuButtons.Add(new MenuButtonData(MainMenuButtonID.Logbook, "Logbook128.png"));
      }

      if (mctrl.LoggerManager.ModemAvailable)
      {
        MainMenuButtons.Add(new MenuButtonData(MainMenuButtonID.Modem, "Modem128.png"));
      }

      SetMainMenuCaptions();
    }


    /// <summary>
    /// Looks up the localized strings at call time, so running it again after a language change
    /// re-captions every tile. MenuButtonData raises PropertyChanged for Title, so bound labels
    /// update in place. Boot has a case even though BuildMainMenu never adds that ID. Extension has
    /// none and would fall to the default, which shows "?" as the title and "-" as the text.
    /// </summary>
    private void SetMainMenuCaptions()
    {
      foreach (MenuButtonData data in MainMenuButtons)
      {
        switch (data.ID)
        {
          case MainMenuButtonID.Connect:
            data.Title = Localization.Text(IDS.Verbinden);
            data.Text = Localization.Text(IDS.Verbindung_mit_Geraet_herstellen);
            break;

          case MainMenuButtonID.OpenFile:
            data.Title = Localization.Text(IDS.Oeffnen);
            data.Text = Localization.Text(IDS.Datei_oeffnen );
            break;

          case MainMenuButtonID.ReadData:
            data.Title = Localization.Text(IDS.Auslesen);
            data.Text = Localization.Text(IDS.Geraet_auslesen);            
            break;

          case MainMenuButtonID.Config:
            data.Title = Localization.Text(IDS.Neustart);
            data.Text = Localization.Text(IDS.Geraet_neu_starten);
            break;

          case MainMenuButtonID.SendToDevice:
            data.Title = Localization.Text(IDS.Uebertragen);
            data.Text = Localization.Text(IDS.SendeAnsGeraet);
            break;

          case MainMenuButtonID.DORREVAN:
            data.Title = Localization.Text(IDS.Pruefparameter);
            data.Text = Localization.Text(IDS.Pruefparameter);
            break;

          case MainMenuButtonID.Evaluation:
            data.Title = Localization.Text(IDS.Auswertung);
            data.Text = Localization.Text(IDS.Datensaetze);            
            break;

          case MainMenuButtonID.Online:
            data.Title = Localization.Text(IDS.Online);
            data.Text = Localization.Text(IDS.OnlineAuswertung);
            break;

          case MainMenuButtonID.SaveFile:
            data.Title = Localization.Text(IDS.Speichern);
            data.Text = Localization.Text(IDS.InDateiSpeichern);            
            break;

          case MainMenuButtonID.EMail:
            data.Title = Localization.Text(IDS.Versenden);
            data.Text = Localization.Text(IDS.DatenEMail);            
            break;

          case MainMenuButtonID.Logbook:
            data.Title = Localization.Text(IDS.Logbuch);
            data.Text = Localization.Text(IDS.LogbuchAuslesen);
            break;

          case MainMenuButtonID.Boot:
            data.Title = Localization.Text(IDS.Update);
            data.Text = Localization.Text(IDS.Geraetaktualisierung);
            break;

          case MainMenuButtonID.Modem:
            data.Title = Localization.Text(IDS.iModem, false);
            data.Text = Localization.Text(IDS.Konfiguration);
            break;

          default:
            data.Title = "?";
            data.Text = "-";
            break;
        }
      }
    }


    /// <summary>
    /// The sender is the Frame built in MainMenuButtonTemplate, and its BindingContext is the
    /// MenuButtonData it displays.
    /// </summary>
    private void OnMainMenuButtonTapped(object sender, EventArgs e)
    {
      MenuButtonData data = (MenuButtonData)((Frame)sender).BindingContext;
      DoMainMenuButtonTapped(data.ID);
    }


    /// <summary>
    /// Maps a tile ID to the start of its flow. An ID with no case does nothing. Extension goes
    /// straight to a picker limited to .xfg files, and Boot starts the update with a password
    /// check. The same two flows are also reached through the SendToDevice selection.
    /// </summary>
    private void DoMainMenuButtonTapped(MainMenuButtonID AID)
    {
      switch (AID)
      {
        case MainMenuButtonID.Connect:
          ConnectQuery();
          break;

        case MainMenuButtonID.OpenFile:
          ShowOpenFilePicker(LoadFileMode.Device);
          break;

        case MainMenuButtonID.SaveFile:
          ShowSaveFilePicker();
          break;

        case MainMenuButtonID.ReadData:
          ShowReadDataOptions();
          break;

        case MainMenuButtonID.Config:
          StartConfig();
          break;

        case MainMenuButtonID.Extension:
          ShowOpenFilePicker(LoadFileMode.Extension);
          break;

        case MainMenuButtonID.Online:
          ShowOnlinePage();
          break;

        case MainMenuButtonID.Evaluation:
          ShowEvaluationPage();
          break;

        case MainMenuButtonID.DORREVAN:
          ShowTestParameterPage();
          break;

        case MainMenuButtonID.EMail:
          ShowEMailPage();
          break;

        case MainMenuButtonID.Logbook:
          ShowLogbookPage();
          break;

        case MainMenuButtonID.Boot:
          StartDeviceBoot(true);
          break;

        case MainMenuButtonID.SendToDevice:
          StartSendToDeviceSelection();
          break;

        case MainMenuButtonID.Modem:
          StartModemConfig();
          break;
      }
    }


    /// <summary>
    /// Called from UI events and from worker threads alike, so it moves the work to the main thread
    /// when needed. On the main thread, Pages.Current is back at Main before this returns. Callers
    /// that open another guarded page right afterwards depend on that.
    /// </summary>
    private void CloseModalPageAndReturnToMainPage(bool AUpdateLayout)
    {
      if (MainThread.IsMainThread)
      {
        ShowMainPage(AUpdateLayout);
      }
      else
      {
        MainThread.BeginInvokeOnMainThread(() =>
        {
          ShowMainPage(AUpdateLayout);
        });
      }
    }


    /// <summary>
    /// Pages.Current is set to Main first, then the top modal page is popped with animation and the
    /// navigation stack goes back to root; neither call is awaited. KeepScreenOn, which
    /// StartReadingTask switches on, is turned off here. Callers pass false when another page or
    /// task follows at once, which skips a menu rebuild in between.
    /// </summary>
    private void ShowMainPage(bool AUpdateLayout)
    {
      mctrl.Pages.Current = ProgPageID.Main;
      Navigation.PopModalAsync(true);
      Navigation.PopToRootAsync();
      DeviceDisplay.KeepScreenOn = false;
      if (AUpdateLayout)
      {
        UpdateLayout();
      }
    }


    /// <summary>
    /// Shared close handler for sub-pages that only need to return to the menu with a rebuild, such
    /// as settings, name plate, online, evaluation and logbook.
    /// </summary>
    private void SubPageClosed(object sender, PageClosedEventArgs e)
    {
      CloseModalPageAndReturnToMainPage(true);
    }


    /// <summary>
    /// Resets the page state to Main whenever the page shows. The language prompt opens only while
    /// the stored language is still None, which is the case until the first choice is made.
    /// </summary>
    protected override void OnAppearing()
    {
      base.OnAppearing();
      mctrl.Pages.Current = ProgPageID.Main;
      if (mctrl.Settings.Language == Language.None)
      {
        SelectLanguage();
      }
    }


    /// <summary>
    /// Shows the four language names under the app title, with no cancel or destructive button. The
    /// answer is compared case-insensitively. Any other answer, including null when the sheet is
    /// dismissed, falls through to German. The choice is stored in the settings and handed to
    /// Localization, then UpdateLayout re-captions everything in the new language.
    /// </summary>
    private async Task SelectLanguage()
    {
      string selected = await DisplayActionSheet(AppVersionInfo.AppTitle(false), null, null,
        Localization.LanguageName(Language.German), Localization.LanguageName(Language.English),
        Localization.LanguageName(Language.Dutch), Localization.LanguageName(Language.Polish));

      if (string.Compare(selected, Localization.LanguageName(Language.English), true) == 0)
      {
        mctrl.Settings.Language = Language.English;
      }
      else if (string.Compare(selected, Localization.LanguageName(Language.Dutch), true) == 0)
      {
        mctrl.Settings.Language = Language.Dutch;
      }
      else if (string.Compare(selected, Localization.LanguageName(Language.Polish), true) == 0)
      {
        mctrl.Settings.Language = Language.Polish;
      }
      else
      {
        mctrl.Settings.Language = Language.German;
      }

      Localization.Language = mctrl.Settings.Language;
      UpdateLayout();
    }


    /// <summary>
    /// Central refresh after any state change. It rebuilds the tiles, shows the logger name on the
    /// name-plate button only while a logger is available, resets the footer buttons and their
    /// layout, and reapplies the header and footer captions.
    /// </summary>
    private void UpdateLayout()
    {
      BuildMainMenu();
      btnNamePlate.Text = mctrl.LoggerManager.LoggerName;
      btnNamePlate.IsVisible = mctrl.LoggerManager.LoggerAvailable;
      UpdateConStateButtons();
      lPageHeader.Text = titlewithbuild ? AppVersionInfo.AppBuild() : AppVersionInfo.AppTitle(false);
      BtnReconnect.Text = Localization.Text(IDS.NeuVerbinden);
      BtnDisconnect.Text = Localization.Text(IDS.Trennen);
      BtnEject.Text = Localization.Text(IDS.Auswerfen);
    }


    /// <summary>
    /// Flips the header between the app title and the build string. The menu is not rebuilt.
    /// </summary>
    private void OnMainBtnInfoClicked(object sender, EventArgs e)
    {
      titlewithbuild = !titlewithbuild;
      lPageHeader.Text = titlewithbuild ? AppVersionInfo.AppBuild() : AppVersionInfo.AppTitle(false);
    }


    /// <summary>
    /// The guard on Main stops a second tap from stacking another name-plate page while one is
    /// already open.
    /// </summary>
    private void OnNamePlateTapped(object sender, EventArgs e)
    {
      if (mctrl.Pages.Current == ProgPageID.Main)
      {
        mctrl.Pages.Current = ProgPageID.NamePlate;
        NamePlatePage page = new NamePlatePage(SubPageClosed);
        Navigation.PushModalAsync(page, true);
      }
    }


    private void OnMainBtnSettingsClicked(object sender, EventArgs e)
    {
      if (mctrl.Pages.Current == ProgPageID.Main)
      {
        mctrl.Pages.Current = ProgPageID.Settings;
        Navigation.PushModalAsync(new SettingsPage(SubPageClosed), true);
      }
    }


    /// <summary>
    /// Shared entry for long-running work. The page receives the handler that starts the work and
    /// its arguments, with the logger manager's CancelEvent as its cancel handler. SetEvents
    /// connects the current logger's progress and state reports to the page. pageProgress is
    /// assigned before the push, so task bodies started from the page can write to it.
    /// </summary>
    private void ShowProgressPage(string ATitle, ProgressMode AMode, EventHandler ATaskStart, EventArgs ATaskArgs)
    {
      NORDELIX.DL.Logger logger = mctrl.LoggerManager.GetLogger();

      // the progress page, including those events to stop the task by HW keys or entering the background
      pageProgress = new ProgressPage(ATitle, AMode, mctrl.LoggerManager.CancelEvent)
      {
        TaskStart = ATaskStart,
        TaskArgs = ATaskArgs
      };

      // progress and state events
      pageProgress.SetEvents(logger);

      Navigation.PushModalAsync(pageProgress, true);
    }

    #endregion

    #region ConnectionHandling

    /// <summary>
    /// Takes one of two paths based on ProgSettings.ConType. If it is None, the connection module
    /// comes from the stored favorite, or, when there is none, from a module list page whose choice
    /// arrives in CommModuleSelected. Otherwise the type is fixed, and depending on
    /// DlSearchSelectMode the user is first asked which device class to search for. In that case
    /// the answer arrives in SearchDeviceClassSelected.
    /// </summary>
    private void ConnectQuery()
    {
      if (ProgSettings.ConType == ConType.None)
      {
        // first check for favorite module and if we need to ask for it
        CPM.Comm.SelectedModule = CPM.Comm.GetFavorite();
        if (CPM.Comm.SelectedModule == null)
        {
          // the list page with connection modules
          CommModulesPage page = new CommModulesPage(CommModulePageMode.Connect, CommModuleSelected);
          Navigation.PushModalAsync(page, true);
        }
        else
        {
          StartConnect();
        }
      }
      else
      {
        if (mctrl.Settings.DlSearchSelectMode == DeviceSearchSelectMode.SelectBeforeConnecting)
        {
          // Three entries in the order Datalogger, iModem and both together. The current
          // DlSearchDevClass, cast to int, is passed as the preselected index.
          List<SelectionItemData> items = new List<SelectionItemData>(3)
          {
            new SelectionItemData()
            { 
              Data = DeviceSearchSelectMode.Datalogger,
              Title = Localization.Text(IDS.Datenlogger),
              Detail = ""
            },
            new SelectionItemData()
            { 
              Data = DeviceSearchSelectMode.iModem,
              Title = Localization.Text(IDS.iModem, false),
              Detail = ""
            },
            new SelectionItemData()
            { 
              Data = DeviceSearchSelectMode.AllDevices,
              Title = Localization.Text(IDS.Datenlogger) + " + " + Localization.Text(IDS.iModem, false),
              Detail = ""
            }
          };

          SelectionPage page = new SelectionPage(Localization.Text(IDS.Geraeteklasse),
            SelectionPageMode.SimpleList | SelectionPageMode.ContinueOnTap,
            items, (int)mctrl.Settings.DlSearchDevClass,
            SearchDeviceClassSelected);
          Navigation.PushModalAsync(page, true);
        }
        else
        {
          // Without the prompt, the configured search mode itself becomes the device class to
          // search for.
          mctrl.Settings.DlSearchDevClass = mctrl.Settings.DlSearchSelectMode;
          StartConnect();
        }
      }
    }


    /// <summary>
    /// The selection page is closed without a menu rebuild because connecting follows. Only a real
    /// selection goes on. If reading the entry's Data fails, the page is closed again,
    /// DlSearchDevClass keeps its old value and StartConnect still runs with it.
    /// </summary>
    private void SearchDeviceClassSelected(object sender,  SelectedItemChangedEventArgs e)
    {
      CloseModalPageAndReturnToMainPage(false);
      if ((e.SelectedItemIndex >= 0) && (e.SelectedItem != null))
      {
        try
        {
          mctrl.Settings.DlSearchDevClass = (DeviceSearchSelectMode)((SelectionItemData)e.SelectedItem).Data;
        }
        catch
        {
          CloseModalPageAndReturnToMainPage(false);
        }

        if (MainThread.IsMainThread)
        {
          StartConnect();
        }
        else
        {
          MainThread.BeginInvokeOnMainThread(() =>
          {
            StartConnect();
          });
        }
      }
    }


    /// <summary>
    /// A negative Result or a null module means nothing was chosen, and the menu comes back
    /// rebuilt. Otherwise the chosen module becomes the selected one and the search class is reset
    /// to the configured mode. StartConnect then takes the connection type from this module,
    /// because ProgSettings.ConType is None on this path.
    /// </summary>
    private void CommModuleSelected(object sender, CommModulePageEventArgs e)
    {
      CloseModalPageAndReturnToMainPage(true);
      if ((e.Result >= 0) && (e.Module != null))
      {
        CPM.Comm.SelectedModule = e.Module;
        mctrl.Settings.DlSearchDevClass = mctrl.Settings.DlSearchSelectMode;
        StartConnect();
      }
    }

    
    /// <summary>
    /// The fixed ProgSettings.ConType wins unless it is None; in that case the selected module's
    /// type is used. For example, with ProgSettings.ConType None and an INet module, the TCP/IP
    /// permission path runs. Serial and USB share the same connecting page, and every other type
    /// goes through the Bluetooth scan.
    /// </summary>
    private void StartConnect()
    {
      ConType contype = ProgSettings.ConType == ConType.None ? CPM.Comm.SelectedModule.ConType : ProgSettings.ConType;
      switch (contype)
      {
        case ConType.Serial:
          StartSerialConnect();
          break;

        case ConType.USB:
          StartSerialConnect();
          break;

        case ConType.INet:
          StartTcpIpConnnect();
          break;

        default:
          StartScan();
          break;
      }      
    }

    #endregion

    #region BluetoothHandling

    /// <summary>
    /// Starts the Bluetooth permission check. What follows happens in BluetoothPermissionChecked
    /// once the check completes, not here.
    /// </summary>
    private void StartScan()
    {
      try
      {
        CheckAndRequestBluetoothPermission();
      }
      catch
      {
        CloseModalPageAndReturnToMainPage(true);
      }
    }


    /// <summary>
    /// Passes true so that missing permissions are requested for the configured BtType. The
    /// continuation is moved to the main thread because it may open a page or an alert.
    /// </summary>
    private async Task CheckAndRequestBluetoothPermission()
    {
      int rescode = await CPM.Comm.Bluetooth.CheckBluetoothPermissions(true, mctrl.Settings.BtType);
      if (MainThread.IsMainThread)
      {
        BluetoothPermissionChecked(rescode);
      }
      else
      {
        MainThread.BeginInvokeOnMainThread(() =>
        {
          BluetoothPermissionChecked(rescode);
        });
      }
    }


    /// <summary>
    /// The integer code is wrapped in a BluetoothResult, which supplies both the success test and
    /// the alert text. If it fails, no device page opens.
    /// </summary>
    private void BluetoothPermissionChecked(int rescode)
    {
      BluetoothResult result = new BluetoothResult() { Code = (BluetoothErrorCode)rescode };
      if (result.Success)
      {
        ShowBluetoothDevicesPage();
      }
      else
      {
        DisplayAlert(Localization.Text(IDS.DrahtloseVerbindung), result.ToString(), Localization.Text(IDS.Ok));
      }
    }


    /// <summary>
    /// Opens the device list only from the menu state. The choice, or the lack of one, comes back
    /// in BluetoothSelected.
    /// </summary>
    private void ShowBluetoothDevicesPage()
    {
      if (mctrl.Pages.Current == ProgPageID.Main)
      {
        mctrl.Pages.Current = ProgPageID.BtDevices;
        BluetoothDevicesPage page = new BluetoothDevicesPage(BluetoothDestType.Device, BluetoothSelected);
        Navigation.PushModalAsync(page, true);
      }
    }


    /// <summary>
    /// A null DeviceInfo means no device was taken, so the menu comes back rebuilt. Otherwise the
    /// list page is closed, the scan is stopped and a connecting page in Search mode opens for that
    /// device. The page state is set directly here because the close just set it back to Main.
    /// </summary>
    private void BluetoothSelected(object sender, BluetoothDeviceSelectedEventArgs e)
    {
      if (e.DeviceInfo != null)
      {
        CloseModalPageAndReturnToMainPage(false);
        CPM.Comm.Bluetooth.StopScan();

        mctrl.Pages.Current = ProgPageID.Connecting;
        ConnectingPage page = new ConnectingPage(e.DeviceInfo, ConnectingMode.Search, ConnectionModeChanged);
        Navigation.PushModalAsync(page, true);
      }
      else
      {
        CloseModalPageAndReturnToMainPage(true);
      }
    }

    #endregion

    #region SerialAndTcpIp_Handling

    /// <summary>
    /// Serial and USB connections use the same connecting page as Bluetooth, but without device
    /// info. The result arrives in ConnectionModeChanged.
    /// </summary>
    private void StartSerialConnect()
    {
      if (mctrl.Pages.Current == ProgPageID.Main)
      {
        mctrl.Pages.Current = ProgPageID.Connecting;
        ConnectingPage page = new ConnectingPage(null, ConnectingMode.Search, ConnectionModeChanged);
        Navigation.PushModalAsync(page, true);
      }
    }
    

    /// <summary>
    /// Starts the TCP/IP permission check. The outcome is handled in TcpIpPermissionChecked.
    /// </summary>
    private void StartTcpIpConnnect()
    {
      try
      {
        CheckAndRequestTcpIpPermission();
      }
      catch
      {
        CloseModalPageAndReturnToMainPage(true);
      }
    }


    /// <summary>
    /// The check and any request are delegated to SubControl. The result is handled on the main
    /// thread because it opens a page or an alert.
    /// </summary>
    private async Task CheckAndRequestTcpIpPermission()
    {
      PermissionStatus rescode = await mctrl.SubControl.CheckAndRequestTcpIpPermission();
      if (MainThread.IsMainThread)
      {
        TcpIpPermissionChecked(rescode);
      }
      else
      {
        MainThread.BeginInvokeOnMainThread(() =>
        {
          TcpIpPermissionChecked(rescode);
        });
      }
    }


    /// <summary>
    /// Only Granted goes on. Any other status is shown by its enum name in brackets after the error
    /// title, for example "(Denied)".
    /// </summary>
    private void TcpIpPermissionChecked(PermissionStatus rescode)
    {
      if (rescode == PermissionStatus.Granted)
      {
        StartTcpIpConnect();
      }
      else
      {
        DisplayAlert("TCP/IP", Localization.Text(IDS.Fehlertitel) + " (" + rescode.ToString() + ")", Localization.Text(IDS.Ok));
      }
    }


    /// <summary>
    /// Same connecting page in Search mode as the serial path, opened only from the menu state.
    /// </summary>
    private void StartTcpIpConnect()
    {
      if (mctrl.Pages.Current == ProgPageID.Main)
      {
        mctrl.Pages.Current = ProgPageID.Connecting;
        ConnectingPage page = new ConnectingPage(null, ConnectingMode.Search, ConnectionModeChanged);
        Navigation.PushModalAsync(page, true);
      }
    }

    #endregion

    #region StateHandling

    /// <summary>
    /// n counts the footer buttons that will be visible, and the column widths are chosen from that
    /// count. Reconnectable and connected gives 1 + 2 = 3, so the first layout is used. Only
    /// connected gives 2, and not connected with devices available and reconnectable also gives 2.
    /// Both of these use the second layout. Eject shows while connected or while devices are
    /// available, and Disconnect shows only while connected.
    /// </summary>
    private void UpdateConStateButtons()
    {     
      BtnReconnect.IsVisible = mctrl.LoggerManager.Reconnectable;
      int n = mctrl.LoggerManager.Reconnectable ? 1 : 0;
      if (mctrl.LoggerManager.ConnectedWithDevices)
      {
        BtnDisconnect.IsVisible = true;
        BtnEject.IsVisible = true;
        n += 2;
      }
      else
      {
        BtnDisconnect.IsVisible = false;
        BtnEject.IsVisible = mctrl.LoggerManager.DevicesAvailable;
        if (mctrl.LoggerManager.DevicesAvailable) n++;
      }

      if (n >= 3)
      {
        // center, left and right
        pageFooterToolbar.ColumnDefinitions[0].Width = GridLength.Star;
        pageFooterToolbar.ColumnDefinitions[1].Width = GridLength.Auto;
        pageFooterToolbar.ColumnDefinitions[2].Width = GridLength.Star;
        pageFooterToolbar.ColumnDefinitions[3].Width = GridLength.Star;
      }
      else
      {
        // center
        pageFooterToolbar.ColumnDefinitions[0].Width = GridLength.Auto;
        pageFooterToolbar.ColumnDefinitions[1].Width = GridLength.Star;
        pageFooterToolbar.ColumnDefinitions[2].Width = GridLength.Auto;
        pageFooterToolbar.ColumnDefinitions[3].Width = GridLength.Auto;
      }
    }


    /// <summary>
    /// Reopens the connecting page in Reconnect mode. Like all connection changes, it ends in
    /// ConnectionModeChanged.
    /// </summary>
    private void BtnReconnectClicked(object sender, EventArgs e)
    {
      ChangeConnectionMode(ConnectingMode.Reconnect);
    }


    private void BtnDisconnectClicked(object sender, EventArgs e)
    {
      ChangeConnectionMode(ConnectingMode.Disconnect);
    }


    /// <summary>
    /// Ejecting needs no page; the menu and footer are rebuilt at once so the tiles match the state
    /// without a device.
    /// </summary>
    private void BtnEjectClicked(object sender, EventArgs e)
    {
      mctrl.EjectDevice();
      UpdateLayout();
    }


    /// <summary>
    /// Shared by Reconnect and Disconnect. It opens a connecting page without device info in the
    /// given mode, and only from the menu state.
    /// </summary>
    private void ChangeConnectionMode(ConnectingMode mode)
    {
      if (mctrl.Pages.Current == ProgPageID.Main)
      {
        mctrl.Pages.Current = ProgPageID.Connecting;
        ConnectingPage page = new ConnectingPage(null, mode, ConnectionModeChanged);
        Navigation.PushModalAsync(page, true);
      }
    }


    /// <summary>
    /// Common end of every connecting page. The menu is always rebuilt so the tiles reflect the new
    /// connection. When the result is not OK, the alert shows the title and text that the
    /// connecting page put into the event args.
    /// </summary>
    private void ConnectionModeChanged(object sender, PageClosedEventArgs e)
    {
      CloseModalPageAndReturnToMainPage(true);

      if (e.Result != ProgPageResult.OK)
      {
        DisplayAlert(e.Title, e.Text, Localization.Text(IDS.Ok));
      }
    }


    #endregion

    #region ReadDataHandling

    /// <summary>
    /// Communication is prepared before the options page opens. StartReadingTask prepares it again
    /// just before reading.
    /// </summary>
    private void ShowReadDataOptions()
    {
      if (mctrl.Pages.Current == ProgPageID.Main)
      {
        mctrl.LoggerManager.PrepareCommunication();
        mctrl.Pages.Current = ProgPageID.ReadData;
        ReadDataPage page = new ReadDataPage(ReadDataPageClosed);
        Navigation.PushModalAsync(page, true);
      }
    }


    /// <summary>
    /// On OK, the options page is closed without a rebuild because the progress page follows. The
    /// short pause noted below sits on the main thread between closing and starting.
    /// </summary>
    private void ReadDataPageClosed(object sender,  ReadDataOptionsEventArgs e)
    {
      if (e.Result == ProgPageResult.OK)
      {
        CloseModalPageAndReturnToMainPage(false);
        // there's a short break required to satisfy the communication driver
        Sys.Core.Delay(250);
        StartReading(e.Options);
      }
      else
      {
        CloseModalPageAndReturnToMainPage(true);
      }
    }


    /// <summary>
    /// The progress page shows elapsed time and a list view while reading.
    /// </summary>
    private void StartReading(NORDELIX.DL.ReadData.Options AOptions)
    {
      ReadingTaskArgs args = new ReadingTaskArgs()
      {
        Options = AOptions
      };
      ShowProgressPage(Localization.Text(IDS.Auslesen), ProgressMode.Time | ProgressMode.List, StartReadingTask, args);
    }


    /// <summary>
    /// KeepScreenOn keeps the display awake during a long read, and ShowMainPage switches it off
    /// again. The read runs on a worker thread; the close, the save prompt and the error alert run
    /// on the main thread afterwards.
    /// </summary>
    private void StartReadingTask(object sender, EventArgs e)
    {
      ReadingTaskArgs args = (ReadingTaskArgs)e;
      DeviceDisplay.KeepScreenOn = true;

      Task.Factory.StartNew(() =>
      {
        // prepare the communication modules and data buffers
        mctrl.LoggerManager.PrepareCommunication();
        // then fire the request and catch the results
        NORDELIX.DL.ReadData.Result result = mctrl.ReadDataFromDevice(args.Options);

        MainThread.BeginInvokeOnMainThread( () =>
        {
          DeviceDisplay.KeepScreenOn = false;
          CloseModalPageAndReturnToMainPage(true);

          if (result.IsValid)
          {
            // The save picker is offered right after a successful read only when the data can be
            // saved and no file has been saved for it yet, which SavedMeasDataFile being empty
            // shows.
            if (mctrl.LoggerManager.Saveable)
            {
              if (mctrl.LoggerManager.SavedMeasDataFile == "")
              {
                ShowSaveFilePicker();
              }
            }
          }
          else
          {
            DisplayAlert(Localization.Text(IDS.Auslesen), result.AsString(), Localization.Text(IDS.Ok));
          }
        });
      });
    }

    #endregion

    #region FileOpenHandling

    /// <summary>
    /// Maps the load mode to the one file extension that the later type check accepts: Device gives
    /// .nordelix, Configuration .kfg, Extension .xfg and Boot .bin. Other modes add none.
    /// </summary>
    private void ShowOpenFilePicker(LoadFileMode mode)
    {
      LoadFileEventArgs args = new LoadFileEventArgs(mode);
      switch (mode)
      {
        case LoadFileMode.Device:
          args.AllowedTypes.Add(".nordelix");
          break;

        case LoadFileMode.Configuration:
          args.AllowedTypes.Add(".kfg");
          break;

        case LoadFileMode.Extension:
          args.AllowedTypes.Add(".xfg");
          break;

        case LoadFileMode.Boot:
          args.AllowedTypes.Add(".bin");
          break;
      }

      ShowOpenFilePicker(args);
    }


    /// <summary>
    /// Asks for read permission first. The same args, now carrying the access result, come back in
    /// ShowOpenFilePickerPage.
    /// </summary>
    private void ShowOpenFilePicker(LoadFileEventArgs e)
    {
      try
      {
        mctrl.CheckAndRequestStorageReadPermission(e, ShowOpenFilePickerPage);
      }
      catch
      {
        CloseModalPageAndReturnToMainPage(true);
      }
    }


    /// <summary>
    /// Shared continuation for opening data files, configuration files, extension files and boot
    /// files. The boot path also arrives here, after asking for write permission. The picker opens
    /// only from the menu state. If access is denied, the menu comes back rebuilt and an alert
    /// explains why.
    /// </summary>
    private void ShowOpenFilePickerPage(object sender, LoadFileEventArgs e)
    {
      if (e.AccessGranted )
      {        
        if (mctrl.Pages.Current == ProgPageID.Main)
        {
          ShowExtendedOpenFilePicker(e);
        }
      }
      else
      {
        CloseModalPageAndReturnToMainPage(true);
        DisplayAlert(Localization.Text(IDS.Oeffnen), Localization.Text(IDS.SpeicherzugriffVerweigert), Localization.Text(IDS.Ok));
      }
    }

    /// <summary>
    /// The system picker is called without a type filter, so the chosen name is checked afterwards
    /// through TypeAllowed. A null result means the user cancelled, and nothing further happens
    /// here. The opened stream is wrapped in a File together with the full path, and each mode's
    /// handler runs on the main thread. The handlers close the file when they are done. Any
    /// exception returns to the menu and shows its message.
    /// </summary>
    private async Task ShowExtendedOpenFilePicker(LoadFileEventArgs e)
    {
      try
      {
        FileResult result = await FilePicker.PickAsync(null);
        if (result != null)
        {
          if (e.TypeAllowed(result.FileName))
          {
            Stream stream = await result.OpenReadAsync();
            if (stream != null)
            {
              NORDELIX.DL.IOUtils.File file = new NORDELIX.DL.IOUtils.File(result.FullPath, stream);
              switch (e.Mode)
              {
                case LoadFileMode.Configuration:
                if (MainThread.IsMainThread)
                {
                  LoadAndSendConfiguration(file);
                }
                else
                {
                  MainThread.BeginInvokeOnMainThread( () =>
                  {
                    LoadAndSendConfiguration(file);
                  });
                }
                break;

              case LoadFileMode.Extension:
                if (MainThread.IsMainThread)
                {
                  LoadAndSendExtension(file);
                }
                else
                {
                  MainThread.BeginInvokeOnMainThread( () =>
                  {
                    LoadAndSendExtension(file);
                  });
                }
                break;

              case LoadFileMode.Boot:
                if (MainThread.IsMainThread)
                {
                  CheckBootFile(file);
                }
                else
                {
                  MainThread.BeginInvokeOnMainThread( () =>
                  {
                    CheckBootFile(file);
                  });
                }
                break;

              default:
                if (MainThread.IsMainThread)
                {
                  LoadFromFile(file);
                }
                else
                {
                  MainThread.BeginInvokeOnMainThread( () =>
                  {
                    LoadFromFile(file);
                  });
                }
                break;
              }
            }
          }
          else // illegal file type
          {
            CloseModalPageAndReturnToMainPage(true);
            await DisplayAlert(Localization.Text(IDS.Fehlertitel), Localization.Text(IDS.NichtUnterstuetzterDateityp), Localization.Text(IDS.Ok));
          }
        }
      }
      catch (Exception ex)
      {
        CloseModalPageAndReturnToMainPage(true);
        await DisplayAlert(Localization.Text(IDS.Fehlertitel), ex.Message, Localization.Text(IDS.Ok));
      }
    }

    /// <summary>
    /// On OK, the path is taken from the page's Text, a fresh read File is opened through
    /// FileOpenRead and it is loaded like a picked file.
    /// </summary>
    private void OpenFilePageClosed(object sender,  PageClosedEventArgs e)
    {
      if (e.Result == ProgPageResult.OK)
      {
        CloseModalPageAndReturnToMainPage(false);
        // with the original file name
        string oldpath = e.Text;
        // and a new file object
        NORDELIX.DL.IOUtils.File file = mctrl.FileOpenRead(oldpath);
        LoadFromFile(file);
      }
      else
      {
        CloseModalPageAndReturnToMainPage(true);
      }
    }


    /// <summary>
    /// Public so that OpenFileFromURL and the picker flow share the same progress-page loading.
    /// </summary>
    public void LoadFromFile(NORDELIX.DL.IOUtils.File file)
    {
      LoadFileTaskArgs args = new LoadFileTaskArgs()
      {
        File = file
      };
      ShowProgressPage(Localization.Text(IDS.Oeffnen), ProgressMode.State | ProgressMode.Time, StartLoadFromFileTask, args);
    }


    /// <summary>
    /// The file name is shown as the progress state, and ClearTemp runs on the calling thread
    /// before the worker starts. The file is closed after loading whatever the result. A failure
    /// alert uses the bare file name as its title.
    /// </summary>
    private void StartLoadFromFileTask(object sender, EventArgs e)
    {
      LoadFileTaskArgs args = (LoadFileTaskArgs)e;

      // progress information of file name
      if (pageProgress != null)
      {
        pageProgress.WriteStateMessage(args.File.FileName);
      }

      mctrl.ClearTemp();

      Task.Factory.StartNew(() =>
      {
        NORDELIX.DL.IOUtils.Result loadresult = mctrl.LoadFromFile(args.File);
        args.File.Close();
        MainThread.BeginInvokeOnMainThread(() =>
        {
          CloseModalPageAndReturnToMainPage(true);

          if (!loadresult.Success)
          {
            DisplayAlert(System.IO.Path.GetFileName(args.File.FullName), loadresult.AsString(), Localization.Text(IDS.Ok));
          }
        });
      });
    }

    #endregion

    #region FileSaveHandling

    /// <summary>
    /// Asks for write permission with a Device-mode args object that allows only .nordelix. The
    /// answer arrives in ShowSaveFilePickerPage.
    /// </summary>
    private void ShowSaveFilePicker()
    {
      try
      {
        LoadFileEventArgs args = new LoadFileEventArgs(LoadFileMode.Device);
        args.AllowedTypes.Add(".nordelix");
        mctrl.CheckAndRequestStorageWritePermission(args, ShowSaveFilePickerPage);
      }
      catch
      {
        CloseModalPageAndReturnToMainPage(true);
      }
    }


    /// <summary>
    /// Saving uses the app's own FilePickerPage in SaveFile mode rather than the system picker. The
    /// name is prefilled with LoggerManager.FileNameSuggestion for an empty folder argument.
    /// </summary>
    private void ShowSaveFilePickerPage(object sender, LoadFileEventArgs e)
    {
      if (e.AccessGranted)
      {
        if (mctrl.Pages.Current == ProgPageID.Main)
        {
          mctrl.Pages.Current = ProgPageID.SaveFile;
          FilePickerPage page = new FilePickerPage(ProgPageID.SaveFile, SaveFilePageClosed)
          {
            FileName = mctrl.LoggerManager.FileNameSuggestion("")
          };
          Navigation.PushModalAsync(page, true);      
        }
      }
      else
      {
        CloseModalPageAndReturnToMainPage(true);
        DisplayAlert(Localization.Text(IDS.Speichern), Localization.Text(IDS.SpeicherzugriffVerweigert), Localization.Text(IDS.Ok));
      }
    }


    private void SaveFilePageClosed(object sender, PageClosedEventArgs e)
    {
      if (e.Result == ProgPageResult.OK)
      {
        CloseModalPageAndReturnToMainPage(false);
        // The chosen name is passed through path validation with the .nordelix extension before
        // writing.
        string path = Sys.Core.ValidatePathName(e.Text, ".nordelix");
        SaveToFile(path, false, SaveToFileFinished);
      }
      else
      {
        CloseModalPageAndReturnToMainPage(true);
      }
    }


    /// <summary>
    /// Takes one of two paths. If FileOpenWrite gives null, the caller either gets an alert at once
    /// or, when a callback is given, receives an error Result through that callback on the same
    /// thread with a null sender. Otherwise the save runs behind a progress page. temp and
    /// onfinished travel in SaveFileEventArgs to StartSaveFileTask.
    /// </summary>
    private void SaveToFile(string path, bool temp, EventHandler<SaveToFileEventArgs> onfinished)
    {
      NORDELIX.DL.IOUtils.File file = mctrl.FileOpenWrite(path);
      if (file == null)
      {
        if (onfinished == null)
        {
          CloseModalPageAndReturnToMainPage(true);
          DisplayAlert(System.IO.Path.GetFileName(path), Localization.Text(IDS.SaveFileErrorMsg), Localization.Text(IDS.Ok));
        }
        else
        {
          NORDELIX.DL.IOUtils.Result result = new NORDELIX.DL.IOUtils.Result()
          {
            ErrorCode = NORDELIX.DL.IOUtils.ErrorCode.Error,
            ErrorMsg = Localization.Text(IDS.SaveFileErrorMsg)
          };
          SaveToFileEventArgs args = new SaveToFileEventArgs()
          {
            Result = result,
            Path = path
          };
          onfinished(null, args);
        }
      }
      else
      {
        SaveFileEventArgs args = new SaveFileEventArgs()
        {
          File = file,
          Path = path,
          Temp = temp,
          OnFinished = onfinished
        };
        ShowProgressPage(Localization.Text(IDS.Speichern), ProgressMode.Time, StartSaveFileTask, args);
      }
    }

    
    /// <summary>
    /// Saves on a worker thread and closes the file afterwards. With no callback, the menu and any
    /// failure alert are handled on the main thread. With a callback, the callback runs on this
    /// worker thread, so it has to move any UI work itself.
    /// </summary>
    private void StartSaveFileTask(object sender, EventArgs e)
    {
      SaveFileEventArgs args = (SaveFileEventArgs)e;

      Task.Factory.StartNew(() =>
      {
        NORDELIX.DL.IOUtils.Result result = mctrl.SaveToFile(args.File, args.Temp);
        args.File.Close();

        if (args.OnFinished == null)
        {
          MainThread.BeginInvokeOnMainThread(() =>
          {
            CloseModalPageAndReturnToMainPage(true);
            if (!result.Success)
            {
              DisplayAlert(System.IO.Path.GetFileName(args.Path), result.AsString(), Localization.Text(IDS.Ok));
            }
          });
        }
        else 
        {
          SaveToFileEventArgs saveresult = new SaveToFileEventArgs()
          {
            Result = result,
            Path = args.Path
          };
          args.OnFinished(null, saveresult);
        }
      });
    }


    /// <summary>
    /// Runs on the save worker after a user save. Temporary data is cleared, the menu comes back
    /// rebuilt, and a failure alert is sent to the main thread.
    /// </summary>
    private void SaveToFileFinished(object sender, SaveToFileEventArgs e)
    {
      mctrl.ClearTemp();
      CloseModalPageAndReturnToMainPage(true);                
      if (!e.Result.Success)
      {
        MainThread.BeginInvokeOnMainThread(() =>
        {
          DisplayAlert(System.IO.Path.GetFileName(e.Path), e.Result.AsString(), Localization.Text(IDS.Ok));
        });
      }
    }

    #endregion

    #region UrlHandling

    /// <summary>
    /// A null File from FileOpenRead makes the call do nothing. When devices are present, the menu
    /// is restored and the device is ejected first, so the loaded file replaces the device data in
    /// the menu. Loading then runs on the main thread because it pushes a progress page.
    /// </summary>
    public void OpenFileFromURL(string url)
    {
      // as soon as the MainPage was loaded. otherwise the whole project will crash !
      NORDELIX.DL.IOUtils.File file = mctrl.FileOpenRead(url);
      if (file != null)
      {
        // check for a connected device first
        if (mctrl.LoggerManager.DevicesAvailable)
        {
          CloseModalPageAndReturnToMainPage(true);
          mctrl.EjectDevice();
          UpdateLayout();
        }

        if (MainThread.IsMainThread)
        {
          LoadFromFile(file);          
        }
        else
        {
          MainThread.BeginInvokeOnMainThread(() =>
          {
            LoadFromFile(file);
          });
        }
      }
    }

    #endregion

    #region ConfigHandling

    /// <summary>
    /// The Config tile, captioned as a restart, opens the restart page, first behind a password
    /// page when the logger asks for one. It runs only from the menu state.
    /// </summary>
    private void StartConfig()
    {
      if (mctrl.Pages.Current == ProgPageID.Main)
      {
        if (mctrl.LoggerManager.PasswordNeeded)
        {
          mctrl.Pages.Current = ProgPageID.Password;
          PasswordPage page = new PasswordPage(mctrl.LoggerManager.Password, PasswordPageClosed);
          Navigation.PushModalAsync(page, true);
        }
        else
        {
          ShowRestartPage();
        }
      }
    }


    /// <summary>
    /// The close runs first so that Pages.Current is Main again; ShowRestartPage checks that state
    /// before it opens anything.
    /// </summary>
    private void PasswordPageClosed(object sender, PageClosedEventArgs e)
    {
      CloseModalPageAndReturnToMainPage(true);

      if (e.Result == ProgPageResult.OK)
      {
        ShowRestartPage();
      }
    }


    private void ShowRestartPage()
    {
      if (mctrl.Pages.Current == ProgPageID.Main)
      {
        mctrl.Pages.Current = ProgPageID.Restart;
        RestartPage page = new RestartPage(RestartPageClosed);
        Navigation.PushModalAsync(page, true);
      };
    }


    /// <summary>
    /// On OK, changes on the restart page send a Datalogger parameterisation followed by restart
    /// and reconnect. With no changes, a plain restart with reconnect runs. Either way the page is
    /// closed without a rebuild because a progress page follows.
    /// </summary>
    private void RestartPageClosed(object sender,  ParameterisationEventArgs e)
    {
      if (e.Result == ProgPageResult.OK)
      {
        CloseModalPageAndReturnToMainPage(false);
        if (e.Changes.Count > 0)
        {
          e.Restart = true;
          e.Reconnect = true;
          e.DeviceType = NORDELIX.DL.DeviceType.Datalogger;
          StartParameterisation(e);
        }
        else
        {
          RestartDevice(true);
        }
      }
      else
      {
        CloseModalPageAndReturnToMainPage(true);
      }
    }
    

    /// <summary>
    /// Shared by the restart, test-parameter, extension, configuration and modem flows. Each flow
    /// decides Restart, Reconnect, ApplyAlways and DeviceType in the args before calling it.
    /// </summary>
    private void StartParameterisation(ParameterisationEventArgs args)
    {
      ShowProgressPage(Localization.Text(IDS.SendeAnsGeraet), ProgressMode.List | ProgressMode.Long, StartParameterisationTask, args);
    }


    /// <summary>
    /// Runs on a worker thread. The modem or the logger is chosen by DeviceType, the device is
    /// pinged, then the change list is sent by ref so each entry's Success can be checked. On
    /// failure, the error title is the Name of the first failed change. For example, changes A ok,
    /// B failed, C failed give the title B, because later entries are skipped once the title is
    /// set.
    /// </summary>
    private void StartParameterisationTask(object sender, EventArgs e)
    {
      ParameterisationEventArgs args = (ParameterisationEventArgs)e;

      Task.Factory.StartNew(() =>
      {
        mctrl.LoggerManager.PrepareCommunication();

        NORDELIX.DL.Logger logger =
          args.DeviceType == NORDELIX.DL.DeviceType.iModem ?
            mctrl.LoggerManager.GetModem() : mctrl.LoggerManager.GetLogger();

        string errortitle = "";
        string errortext = Localization.Text(IDS.Konfigurationsmisserfolg);

        logger.Device.Ping(true, 2000);
        bool result = logger.Device.SendAndApplyParameterisation(ref args.Changes);
        if (!result)
        {
          for (int i = 0; i < args.Changes.Count; i++)
          {
            if (!args.Changes[i].Success && (errortitle == ""))
            {
              errortitle = args.Changes[i].Name;
            }
          }
        }

        // Restart and reconnect run only while every earlier stage has succeeded. A failing later
        // stage overwrites the error title and text, so the alert names the last stage that was
        // tried.
        if (result && args.Restart)
        {
          pageProgress?.ChangeTitle(Localization.Text(IDS.Neustart));
          logger.Device.Ping(10000);
          result = logger.Device.Restart(DateTime.Now, true);
          if (!result)
          {
            errortitle = Localization.Text(IDS.Neustart);
            errortext = Localization.Text(IDS.Neustartmisserfolg);
          }
        }

        if (result && args.Reconnect)
        {
          pageProgress?.ChangeTitle(Localization.Text(IDS.Verbinden));
          result = logger.Device.Connect();
          if (!result)
          {
            errortitle = Localization.Text(IDS.Verbinden);
            errortext = Localization.Text(IDS.VerbindungZumGerätFehlgeschlagen);
          }
        }

        // Back on the main thread. If anything failed and ApplyAlways is set, the change list is
        // still passed to ApplyParameterisation. An empty error title is replaced by the generic
        // one before the alert.
        MainThread.BeginInvokeOnMainThread(() =>
        {
          CloseModalPageAndReturnToMainPage(true);
          if (!result)
          {
            if (args.ApplyAlways)
            {
              logger.Device.ApplyParameterisation(args.Changes);
            }

            if (errortitle == "")
            {
              errortitle = Localization.Text(IDS.Fehlertitel);
            }

            DisplayAlert(errortitle, errortext, Localization.Text(IDS.Ok));
          }
        });
      });
    }


    private void RestartDevice(bool AReconnect)
    {
      RestartEventArgs args = new RestartEventArgs()
      {
        Reconnect = AReconnect,
      };
      ShowProgressPage(Localization.Text(IDS.Neustart), ProgressMode.List | ProgressMode.Long, StartRestartTask, args);
    }
    

    /// <summary>
    /// Communication is prepared on the calling thread before the worker starts. The worker pings,
    /// restarts with the current time, and reconnects only when the restart worked and a reconnect
    /// was asked for. A single generic restart-failure alert covers both stages.
    /// </summary>
    private void StartRestartTask(object sender, EventArgs e)
    {
      RestartEventArgs args = (RestartEventArgs)e;
      mctrl.LoggerManager.PrepareCommunication();

      Task.Factory.StartNew(() =>
      {
        NORDELIX.DL.Logger logger = mctrl.LoggerManager.GetLogger();
        logger.Device.Ping(10000);
        bool result =  logger.Device.Restart(DateTime.Now, true);

        if (result && args.Reconnect)
        {
          result = logger.Device.Connect();
        }

        MainThread.BeginInvokeOnMainThread(() =>
        {
          CloseModalPageAndReturnToMainPage(true);
          if (!result)
          {
            DisplayAlert(Localization.Text(IDS.Neustart), Localization.Text(IDS.Neustartmisserfolg), Localization.Text(IDS.Ok));
          }
        });
      });
    }
    #endregion

    #region OnlineHandling

    /// <summary>
    /// Communication is prepared before the live view opens. Closing it returns through
    /// SubPageClosed.
    /// </summary>
    private void ShowOnlinePage()
    {
      if (mctrl.Pages.Current == ProgPageID.Main)
      {
        mctrl.LoggerManager.PrepareCommunication();
        mctrl.Pages.Current = ProgPageID.Online;
        OnlinePage page = new OnlinePage(SubPageClosed);
        Navigation.PushModalAsync(page, true);
      }
    }
    #endregion

    #region EvaluationPage

    /// <summary>
    /// The evaluation page opens in table mode, and its page ID is also set as the current page
    /// state.
    /// </summary>
    private void ShowEvaluationPage()
    {
      if (mctrl.Pages.Current == ProgPageID.Main)
      {
        mctrl.Pages.Current = ProgPageID.Table;
        EvaluationPage page = new EvaluationPage(ProgPageID.Table, SubPageClosed);
        Navigation.PushModalAsync(page, true);        
      }
    }
    #endregion

    #region EMailHandling

    /// <summary>
    /// Each send starts a new EMail whose subject is the logger serial number plus a localized
    /// word. With the standard mail app setting, the app's own e-mail page is skipped; otherwise
    /// that page opens prefilled with the last recipient. The attachment is settled in
    /// ValidateEmailAttachment either way.
    /// </summary>
    private void ShowEMailPage()
    {
      mctrl.EMail = new EMail.EMail()
      {
        Subject = mctrl.LoggerManager.LoggerSerNo + " " + Localization.Text(IDS.Messdaten)
      };
      if (mctrl.Settings.UseStandardEmailApp)
      {
        ValidateEmailAttachment();
      }
      else
      {
        if (mctrl.Pages.Current == ProgPageID.Main)
        {
          mctrl.EMail.Recipient = mctrl.Settings.LastRecipient;
          mctrl.Pages.Current = ProgPageID.EMail;
          EMailPage page = new EMailPage(EmailPageClosed);
          Navigation.PushModalAsync(page, true);
        }
      }
    }


    /// <summary>
    /// On OK, the edited subject and recipient are taken over and the recipient is saved as the
    /// next default. The page closes without a rebuild because attaching and sending follow.
    /// </summary>
    private void EmailPageClosed(object sender,  EMailPageClosedEventArgs e)
    {
      if (e.Result)
      {
        CloseModalPageAndReturnToMainPage(false);
        mctrl.EMail.Subject = e.Subject;
        mctrl.EMail.Recipient = e.Recipient;
        mctrl.Settings.LastRecipient = mctrl.EMail.Recipient;
        ValidateEmailAttachment();
      }
      else
      {
        CloseModalPageAndReturnToMainPage(true);
      }
    }


    /// <summary>
    /// Data that is already on file is attached directly. If there is no current file, the data is
    /// first written as a temporary file, after write permission in Mail mode, and that path
    /// becomes the attachment.
    /// </summary>
    private void ValidateEmailAttachment()
    {
      mctrl.EMail.Attachment = mctrl.LoggerManager.CurrentMeasDataFile;
      if (mctrl.EMail.Attachment == "")
      {
        try
        {
          LoadFileEventArgs args = new LoadFileEventArgs(LoadFileMode.Mail);
          mctrl.CheckAndRequestStorageWritePermission(args, SaveTempEMailAttachment);
        }
        catch
        {
          CloseModalPageAndReturnToMainPage(true);
        }
      }
      else
      {
        SendEMail();
      }
    }


    /// <summary>
    /// The temp folder from SubControl is passed to FileNameSuggestion to build the full path.
    /// SaveToFile is called with temp set, and the result comes back in SaveEMailFileFinished.
    /// </summary>
    private void SaveTempEMailAttachment(object sender, LoadFileEventArgs e)
    {
      if (e.AccessGranted)
      {
        string path = mctrl.SubControl.GetTempPath();
        path = mctrl.LoggerManager.FileNameSuggestion(path);
        SaveToFile(path, true, SaveEMailFileFinished);
      }
      else
      {
        CloseModalPageAndReturnToMainPage(true);
        DisplayAlert(Localization.Text(IDS.Speichern), Localization.Text(IDS.SpeicherzugriffVerweigert), Localization.Text(IDS.Ok));
      }
    }

    /// <summary>
    /// Called on the save worker, or at once if the file could not be opened. On success, the saved
    /// path becomes the attachment and sending continues; on failure, the menu returns and the save
    /// error is shown.
    /// </summary>
    private void SaveEMailFileFinished(object sender, SaveToFileEventArgs e)
    {
      if (e.Result.Success)
      {
        CloseModalPageAndReturnToMainPage(false);
        mctrl.EMail.Attachment = e.Path;
        SendEMail();
      }
      else
      {
        CloseModalPageAndReturnToMainPage(true);
        DisplayAlert(System.IO.Path.GetFileName(e.Path), e.Result.AsString(), Localization.Text(IDS.Ok));
      }
    }


    /// <summary>
    /// The body starts with the name plate's device name. When measurement data is present, a
    /// second line gives its range as From - Until. OnSent is connected before sending, and the
    /// send itself starts on the main thread after the menu is restored.
    /// </summary>
    private void SendEMail()
    {
      NamePlate namePlate = mctrl.LoggerManager.GetLogger().GetNamePlate(null);

      mctrl.EMail.Body = namePlate.DevName;
      if (namePlate.PrgMeasData.Available)
      {
        // extend body text with date range of measurements
        mctrl.EMail.Body += System.Environment.NewLine;
        mctrl.EMail.Body += namePlate.PrgMeasData.From.ToString("") + " - ";
        mctrl.EMail.Body += namePlate.PrgMeasData.Until.ToString("");
      }

      mctrl.EMail.OnSent = EMailSent;
      CloseModalPageAndReturnToMainPage(true);
      if (MainThread.IsMainThread)
      {
        DoSendEMailAsync();
      }
      else
      {
        MainThread.BeginInvokeOnMainThread(() =>
        {
          DoSendEMailAsync();
        });
      }
    }


    /// <summary>
    /// The send is awaited inside an async void method, so callers do not wait for it. The outcome
    /// is reported through EMail.OnSent.
    /// </summary>
    private async void DoSendEMailAsync()
    {
      await mctrl.EMail.Send();
    }


    /// <summary>
    /// Shows e.ErrorMsg in an alert every time the send reports back.
    /// </summary>
    private void EMailSent(object sender, SentEventArgs e)
    {
      DisplayAlert(Localization.Text(IDS.eMail), e.ErrorMsg, Localization.Text(IDS.Ok));
    }

    #endregion

    #region TestParameter

    /// <summary>
    /// The protocol page opens with both of its further arguments null. Its changes come back in
    /// ProtocolPageClosed.
    /// </summary>
    private void ShowTestParameterPage()
    {
      if (mctrl.Pages.Current == ProgPageID.Main)
      {
        mctrl.Pages.Current = ProgPageID.DORREVAN;
        ProtocolPage page = new ProtocolPage(ProtocolPageClosed, null, null);
        Navigation.PushModalAsync(page, true);
      }      
    }


    /// <summary>
    /// The page is closed with a rebuild before the check. Test parameter changes are sent without
    /// restart or reconnect, and ApplyAlways applies them even when sending fails. With no changes,
    /// nothing more happens.
    /// </summary>
    private void ProtocolPageClosed(object sender,  ParameterisationEventArgs e)
    {
      CloseModalPageAndReturnToMainPage(true);
      if ((e.Result == ProgPageResult.OK) && (e.Changes.Count > 0))
      {
        e.Restart = false;
        e.Reconnect = false;
        e.ApplyAlways = true;
        StartParameterisation(e);
      }
    }

    #endregion

    #region ExtensionHandling

    /// <summary>
    /// The configurator and its specialization are prepared on the calling thread, and the .xfg
    /// file is read on a worker. Every change with the Extension ID is collected, whether or not
    /// its Changed flag is set, which differs from the configuration path. The parameterisation is
    /// sent with ApplyAlways but without restart or reconnect. If nothing is collected, nothing
    /// more happens.
    /// </summary>
    private void LoadAndSendExtension(NORDELIX.DL.IOUtils.File file)
    {
      NORDELIX.DL.Logger logger = mctrl.LoggerManager.GetLogger();
      Configurator config = logger.Device.PrepareParameterisation();
      NORDELIX.DL.Specialization.Specialization spec = config.Specialization;

      Task.Factory.StartNew(() =>
      {
        NORDELIX.DL.IOUtils.Result result = spec.LoadXfg(file);
        file.Close();

        CloseModalPageAndReturnToMainPage(true);

        if (result.Success)
        {
          config.Specialization = spec;
          ParameterisationEventArgs args = new ParameterisationEventArgs()
          {
            ApplyAlways = true
          };
          List<NORDELIX.DL.Parameterisation.Info> changes = config.Compare(logger.Device);
          foreach (NORDELIX.DL.Parameterisation.Info change in changes)
          {
            if (change.ID == NORDELIX.DL.Parameterisation.ID.Extension)
            {
              args.Changes.Add(change);
            }
          }

          if (args.Changes.Count > 0)
          {
            if (MainThread.IsMainThread)
            {
              StartParameterisation(args);
            }
            else
            {
              MainThread.BeginInvokeOnMainThread(() =>
              {
                StartParameterisation(args);
              });
            }
          }
        }
        else
        {
          // This alert is dispatched to the main thread like the parameterisation start above.
          MainThread.BeginInvokeOnMainThread(() =>
          {
            DisplayAlert(System.IO.Path.GetFileName(file.FullName), result.AsString(), Localization.Text(IDS.Ok));
          });
        }
      });
    }

    #endregion

    #region LogbookHandling

    /// <summary>
    /// The logbook page opens only from the menu state and closes through SubPageClosed.
    /// </summary>
    private void ShowLogbookPage()
    {
      if (mctrl.Pages.Current == ProgPageID.Main)
      {
        mctrl.Pages.Current = ProgPageID.Logbook;
        LogbookPage page = new LogbookPage(SubPageClosed);
        Navigation.PushModalAsync(page, true);
      }
    }

    #endregion

    #region BootHandling

    /// <summary>
    /// With checkpassword true and a password needed, a password page comes first and its OK calls
    /// back here with false. Otherwise a new BootAssistant is built for the current logger and the
    /// first step starts.
    /// </summary>
    private void StartDeviceBoot(bool checkpassword)
    {
      if (checkpassword && mctrl.LoggerManager.PasswordNeeded)
      {
        mctrl.Pages.Current = ProgPageID.Password;
        PasswordPage page = new PasswordPage(mctrl.LoggerManager.Password, BootPasswordPageClosed);
        Navigation.PushModalAsync(page, true);
      }
      else
      {
        NORDELIX.DL.Logger logger = mctrl.LoggerManager.GetLogger();
        BootAssistant = new BootAssistant(logger);
        ContinueBoot();
      }
    }

    /// <summary>
    /// The page is closed before the boot starts again. Passing false skips the password check, so
    /// the password page does not open a second time.
    /// </summary>
    private void BootPasswordPageClosed(object sender, PageClosedEventArgs e)
    {
      CloseModalPageAndReturnToMainPage(true);
      // do not check the password anymore
      if (e.Result == ProgPageResult.OK)
      {
        if (MainThread.IsMainThread)
        {
          StartDeviceBoot(false);
        }
        else
        {
          MainThread.BeginInvokeOnMainThread(() =>
          {
            StartDeviceBoot(false);
          });
        }
      }
    }

    /// <summary>
    /// Advances the boot sequence. While BootAssistant.Proceed is true, CurStep is raised by one
    /// and the matching step runs on the main thread; otherwise the result is shown. Steps
    /// finishing on worker threads call this directly, which is why both branches move their work
    /// to the main thread.
    /// </summary>
    private void ContinueBoot()
    {
      // proceed to the next step if everythings fits
      if (BootAssistant.Proceed)
      {
        BootAssistant.CurStep++;
        if (MainThread.IsMainThread)
        {
          StartBootStep();
        }
        else
        {
          MainThread.BeginInvokeOnMainThread(() =>
          {
            StartBootStep();
          });
        }
      }
      else // reached last step or error, will exit boot page mode
      {
        if (MainThread.IsMainThread)
        {
          ShowBootResult();
        }
        else
        {
          MainThread.BeginInvokeOnMainThread(() =>
          {
            ShowBootResult();
          });
        }
      }
    }


    /// <summary>
    /// Steps 1 to 10 in order: prepare, warning, target module, file choice, file load, read
    /// current values, transfer, wait for device, send values back, restart. Any other number shows
    /// the result.
    /// </summary>
    private void StartBootStep()
    {
      switch (BootAssistant.CurStep)
      {
        case 1:
          PrepareBoot();
          break;

        case 2:
          ShowBootWarning();
          break;

        case 3:
          SelectBootTarget();
          break;

        case 4:
          SelectBootFile();
          break;

        case 5:
          LoadBootFile();
          break;

        case 6:
          ReadCurrentBootValues();
          break;

        case 7:
          StartBootTransfer();
          break;

        case 8:
          WaitAfterBoot();
          break;

        case 9:
          SendCurrentBootValues();
          break;

        case 10:
          RestartAfterBoot();
          break;

        default:
          if (MainThread.IsMainThread)
          {
            ShowBootResult();
          }
          else
          {
            MainThread.BeginInvokeOnMainThread(() =>
            {
              ShowBootResult();
            });
          }
          break;
      }
    }

    /// <summary>
    /// Preparation runs synchronously on the main thread before the next step.
    /// </summary>
    private void PrepareBoot()
    {
      BootAssistant.Prepare();
      ContinueBoot();
    }


    /// <summary>
    /// A No answer sets Cancelled, and an exception while showing the question sets Error.
    /// ContinueBoot runs in every case, and BootAssistant.Proceed decides from the result whether
    /// the sequence goes on.
    /// </summary>
    private async Task ShowBootWarning()
    {
      try
      {
        if (!await DisplayAlert(Localization.Text(IDS.Update), Localization.Text(IDS.Neustartwarnung), Localization.Text(IDS.Ja), Localization.Text(IDS.Nein)))
        {
          BootAssistant.Result.ErrorCode = NORDELIX.DL.Boot.ErrorCode.Cancelled;
        }
      }
      catch
      {
        BootAssistant.Result.ErrorCode = NORDELIX.DL.Boot.ErrorCode.Error;
      }
      ContinueBoot();
    }


    /// <summary>
    /// Only the N7 device class is asked for a target. For other classes this step goes straight on
    /// with TargetMode left as BootAssistant set it.
    /// </summary>
    private async Task SelectBootTarget()
    {
      if (BootAssistant.DevClass == DeviceClass.N7)
      {
        // ask for target options first
        string selected = await DisplayActionSheet(Localization.Text(IDS.Modultyp), Localization.Text(IDS.Abbrechen), null,
          Localization.Text(IDS.ZentralUndDisplaymodul) + " (ZM+DM)", Localization.Text(IDS.Zentralmodul) + " (ZM)", Localization.Text(IDS.Displaymodul) + " (DM)");

        // DisplayActionSheet gives null when the sheet is dismissed, so dismissing counts as
        // cancelling.
        if ((selected == null) || (selected == Localization.Text(IDS.Abbrechen)))
        {
          BootAssistant.Result.ErrorCode = NORDELIX.DL.Boot.ErrorCode.Cancelled;
        }
        else if (selected == Localization.Text(IDS.Zentralmodul) + " (ZM)")
        {
          // TargetMode 1 is the central module, 2 the display module, and 0 both, which is also
          // what any other answer than cancel or the two single options selects.
          BootAssistant.Parameter.TargetMode = 1;
        }
        else if (selected == Localization.Text(IDS.Displaymodul) + " (DM)")
        {
          BootAssistant.Parameter.TargetMode = 2;
        }
        else
        {
          BootAssistant.Parameter.TargetMode = 0;
        }
      }
      ContinueBoot();
    }
    

    /// <summary>
    /// Continues through ShowOpenFilePickerPage and ShowExtendedOpenFilePicker in Boot mode, which
    /// ends in CheckBootFile. This step itself does not call ContinueBoot, and exceptions here are
    /// dropped.
    /// </summary>
    private void SelectBootFile()
    {
      try
      {
        LoadFileEventArgs args = new LoadFileEventArgs(LoadFileMode.Boot);
        args.AllowedTypes.Add(".bin");
        mctrl.CheckAndRequestStorageWritePermission(args, ShowOpenFilePickerPage);
      }
      catch
      {
      }
    }

    /// <summary>
    /// The file is stored in BootAssistant first so that later steps and the confirmation text can
    /// use it. An unexpected name needs the user's confirmation before the sequence goes on.
    /// </summary>
    private void CheckBootFile(NORDELIX.DL.IOUtils.File file)
    {
      BootAssistant.File = file;
      if (BootAssistant.IsExpectedFileName(file.FileName))
      {
        ContinueBoot();
      }
      else
      {
        ConfirmBootFile();
      }
    }


    /// <summary>
    /// The message shows the chosen file name next to the expected one. Continue keeps the file and
    /// moves on. Cancel sets InvalidFileName and returns to the menu without a rebuild;
    /// ContinueBoot is not called, so no result alert follows on this path.
    /// </summary>
    private async Task ConfirmBootFile()
    {
      string msg = Localization.Text(IDS.Datei) + ": " + System.IO.Path.GetFileName(BootAssistant.File.FileName);
      msg += System.Environment.NewLine;
      msg += Localization.Text(IDS.erwartet) + ": " + BootAssistant.ExpectedFileName;

      if (await DisplayAlert(Localization.Text(IDS.BootError_FileName), msg, Localization.Text(IDS.Weiter), Localization.Text(IDS.Abbrechen)))
      {
        ContinueBoot();
      }
      else
      {
        BootAssistant.Result.ErrorCode = NORDELIX.DL.Boot.ErrorCode.InvalidFileName;
        CloseModalPageAndReturnToMainPage(false);
      }
    }


    /// <summary>
    /// Unlike ShowProgressPage, this progress page uses CancelBoot as its cancel handler and has no
    /// logger events set. Only the display's OnProgress is pointed at the page's SetProgress. The
    /// page stays open for steps 5 to 10, which write their status to it through pageProgress.
    /// </summary>
    private void LoadBootFile()
    {
      // its all about communication, so we need a progress page provided to
      // get the data communications and the update communication working together    
      // the progress page, including those events to stop the task by HW keys or entering the background          
      pageProgress = new ProgressPage(Localization.Text(IDS.Update), ProgressMode.List, CancelBoot)
      {
        TaskStart = StartLoadBootFileTask,
        TaskArgs = new LoadFileTaskArgs()
        {
          File = BootAssistant.File
        }
      };
      BootAssistant.Logger.Control.Display.OnProgress = pageProgress.SetProgress;
      Navigation.PushModalAsync(pageProgress, true);
    }


    /// <summary>
    /// At step 8 or 10, cancel only sets a flag that the wait or restart loop checks, so these
    /// steps finish through their own loops. At any other step the result becomes Cancelled,
    /// running logger manager work is cancelled, the menu returns and ContinueBoot lets
    /// BootAssistant decide what follows.
    /// </summary>
    public void CancelBoot(object sender, EventArgs e)
    {
      switch (BootAssistant.CurStep)
      {
        case 8:
          BootAssistant.WaitingCancelled = true;
          break;

        case 10:
          BootAssistant.RestartCancelled = true;
          break;

        default:
          BootAssistant.Result.ErrorCode = NORDELIX.DL.Boot.ErrorCode.Cancelled;
          mctrl.LoggerManager.Cancel();
          CloseModalPageAndReturnToMainPage(true);
          ContinueBoot();
          break;
      }
    }

    /// <summary>
    /// The file name is shown as the progress state, the file is loaded into BootAssistant on a
    /// worker and then closed, and the sequence goes on from there.
    /// </summary>
    private void StartLoadBootFileTask(object sender, EventArgs e)
    {
      LoadFileTaskArgs args = (LoadFileTaskArgs)e;

      // progress information of file name
      if (pageProgress != null)
      {
        pageProgress.WriteStateMessage(args.File.FileName);
      }

      Task.Factory.StartNew(() =>
      {
        BootAssistant.LoadFile(args.File);
        args.File.Close();
        ContinueBoot();
      });
    }


    /// <summary>
    /// The device is pinged before its current values are read, all on a worker. ContinueBoot moves
    /// the next step back to the main thread.
    /// </summary>
    private void ReadCurrentBootValues()
    {
      Task.Factory.StartNew( () =>
      {
        BootAssistant.Logger.Device.Ping(true, 2000);
        if (pageProgress != null)
        {
          pageProgress.WriteStateMessage(Localization.Text(IDS.LeseAktuelleWerte));
        }

        BootAssistant.ReadCurrentValues();
        ContinueBoot();
      });
    }


    /// <summary>
    /// Communication is prepared on the worker immediately before the update is sent, and the
    /// sequence continues when sending returns.
    /// </summary>
    private void StartBootTransfer()
    {
      Task.Factory.StartNew(() =>
      {
        mctrl.LoggerManager.PrepareCommunication();

        if (pageProgress != null)
        {
          pageProgress.WriteStateMessage(Localization.Text(IDS.BootTransmitting));
        }
        BootAssistant.SendUpdate();
        ContinueBoot();
      });
    }


    /// <summary>
    /// DeviceReady, WaitingCancelled and WaitStart are reset first because the readiness loop reads
    /// them. With the WaitAfterBoot setting, the port is closed, and the cycle continues through
    /// BootWaitDisconnected, BootWaitAndReconnect, BootWaitReconnected and BootCheckReadiness until
    /// the device is ready or the wait is cancelled. Without the setting, a single delay is taken
    /// and the device is treated as ready.
    /// </summary>
    private void WaitAfterBoot()
    {
      BootAssistant.DeviceReady = false;
      BootAssistant.WaitingCancelled = false;
      BootAssistant.WaitStart = DateTime.Now;

      if (pageProgress != null)
      {
        pageProgress.WriteStateMessage(Localization.Text(IDS.WarteAufGeraet));
      }

      if (mctrl.Settings.WaitAfterBoot)
      {
        Task.Factory.StartNew(() =>
        {
          if (pageProgress != null)
          {
            pageProgress.WriteStateMessage(Localization.Text(IDS.SchliesseSchnittstelle));
          }
          BootAssistant.Logger.Control.CommDevice?.Disconnect(BootWaitDisconnected);
        });
      }
      else
      {
        Sys.Core.Delay(2000, BootAssistant.Logger.Control.CancelToken);
        BootAssistant.DeviceReady = true;
        ContinueBoot();
      }
    }


    /// <summary>
    /// The disconnect callback may arrive on any thread, so the next stage starts on the main
    /// thread.
    /// </summary>
    private void BootWaitDisconnected(object sender, CommResultEventArgs e)
    {
      if (MainThread.IsMainThread)
      {
        BootWaitAndReconnect();
      }
      else
      {
        MainThread.BeginInvokeOnMainThread(() =>
        {
          BootWaitAndReconnect();
        });
      }
    }


    /// <summary>
    /// Waits with the logger's cancel token, then opens the port again. The reconnect result comes
    /// back in BootWaitReconnected.
    /// </summary>
    private void BootWaitAndReconnect()
    {
      Task.Factory.StartNew(() =>
      {
        Sys.Core.Delay(5000, BootAssistant.Logger.Control.CancelToken);
        if (pageProgress != null)
        {
          pageProgress.WriteStateMessage(Localization.Text(IDS.OeffneSchnittstelle));
        }
        BootAssistant.Logger.Control.CommDevice?.Connect(true,  BootWaitReconnected);
      });
    }


    /// <summary>
    /// Like the disconnect callback, the reconnect callback is moved to the main thread before
    /// readiness is checked.
    /// </summary>
    private void BootWaitReconnected(object sender, CommResultEventArgs e)
    {
      if (MainThread.IsMainThread)
      {
        BootCheckReadiness();
      }
      else
      {
        MainThread.BeginInvokeOnMainThread(() =>
        {
          BootCheckReadiness();
        });
      }    
    }


    /// <summary>
    /// Shows the elapsed wait as minutes and seconds; for example, 95 seconds since WaitStart shows
    /// as 01:35. Readiness or a user cancel clears the state text and ends the wait. Otherwise the
    /// port is closed again, which starts another disconnect, delay and reconnect round.
    /// </summary>
    private void BootCheckReadiness()
    {
      TimeSpan dif = DateTime.Now - BootAssistant.WaitStart;

      if (pageProgress != null)
      {
        pageProgress.WriteStateMessage(Localization.Text(IDS.WarteAufGeraet) + " " + dif.ToString(@"mm\:ss"));
      }

      BootAssistant.CheckReadiness();

      // done -> continue with parameter
      if (BootAssistant.DeviceReady || BootAssistant.WaitingCancelled)
      {
        if (pageProgress != null)
        {
          pageProgress.WriteStateMessage("", ProgressMode.State);
        }
        ContinueBoot();
      }
      // keep going -> close and open port and check one more time
      else
      {
        Task.Factory.StartNew(() =>
        {
          if (pageProgress != null)
          {
            pageProgress.WriteStateMessage(Localization.Text(IDS.SchliesseSchnittstelle));
          }
          BootAssistant.Logger.Control.CommDevice?.Disconnect(BootWaitDisconnected);
        });
      }
    }


    /// <summary>
    /// The stored values are sent back only to a device that was found ready. Otherwise this step
    /// is skipped and the sequence goes on.
    /// </summary>
    private void SendCurrentBootValues()
    {
      if (BootAssistant.DeviceReady)
      {
        Task.Factory.StartNew(() =>
        {
          if (pageProgress != null)
          {
            pageProgress.WriteStateMessage(Localization.Text(IDS.SendeAktuelleWerte));
          }
          BootAssistant.SendCurrentValues();
          ContinueBoot();
        });
      }
      else
      {
        ContinueBoot();
      }
    }


    /// <summary>
    /// Restarts only when the RestartAfterBoot setting is on and the device is ready. Each failed
    /// attempt that was not cancelled asks whether to try again, and No sets RestartCancelled,
    /// which ends the loop. From the second attempt on, the state line shows the attempt number,
    /// for example "Restart 2" in the current language.
    /// </summary>
    private void RestartAfterBoot()
    {
      if (mctrl.Settings.RestartAfterBoot && BootAssistant.DeviceReady)
      {
        if (pageProgress != null)
        {
          pageProgress.WriteStateMessage(Localization.Text(IDS.Neustart));
        }

        BootAssistant.DeviceRestarted = false;
        BootAssistant.RestartCancelled = false;

        Task.Factory.StartNew(async () =>
        {
          int trials = 1;
          do
          {
            if (trials > 1)
            {
              if (pageProgress != null)
              {
                pageProgress.ChangeStateMessage(Localization.Text(IDS.Neustart) + " " + trials.ToString());
              }
            }

            BootAssistant.Restart();

            if (!BootAssistant.DeviceRestarted && !BootAssistant.RestartCancelled)
            {
              bool query = await DisplayAlert(Localization.Text(IDS.Neustart), Localization.Text(IDS.Neustartmisserfolg),
                Localization.Text(IDS.Wiederholen), Localization.Text(IDS.Nein));
              BootAssistant.RestartCancelled = !query;
            }

            trials++;
          }
          while (!BootAssistant.DeviceRestarted && !BootAssistant.RestartCancelled);

          ContinueBoot();
        });
      }
      else
      {
        ContinueBoot();
      }
    }

    /// <summary>
    /// The final result of the sequence, success or error code, is shown as text after the menu has
    /// been rebuilt.
    /// </summary>
    private void ShowBootResult()
    {
      CloseModalPageAndReturnToMainPage(true);
      DisplayAlert(Localization.Text(IDS.Update), BootAssistant.Result.AsString(), Localization.Text(IDS.Ok));
    }

    #endregion

    #region SendToDevice

    /// <summary>
    /// Builds a new list of the transfer modes the logger currently allows, in the order
    /// configuration, extension and boot. Each entry's Data holds the LoadFileMode and its Detail
    /// the file pattern. BuildMainMenu uses its count to show the SendToDevice tile.
    /// </summary>
    public List<SelectionItemData> SendToDeviceModes
    {
      get
      {
        List<SelectionItemData> send2devmodes = new List<SelectionItemData>();
        if (mctrl.LoggerManager.Configurable)
        {
          send2devmodes.Add(new SelectionItemData()
          {
            Data = LoadFileMode.Configuration,
            Title = Localization.Text(IDS.Konfiguration),
            Detail = "*.kfg"
          });
        }
        if (mctrl.LoggerManager.Extendable)
        {
          send2devmodes.Add(new SelectionItemData()
          {
            Data = LoadFileMode.Extension,
            Title = Localization.Text(IDS.Erweiterung),
            Detail = "*.xfg"
          });
        }
        if (mctrl.LoggerManager.Bootable)
        {
          send2devmodes.Add(new SelectionItemData()
          {
            Data = LoadFileMode.Boot,
            Title = Localization.Text(IDS.Update),
            Detail = "*.bin"
          });
        }
        return send2devmodes;
      }
    }


    /// <summary>
    /// The list is read once so that the count used for preselection matches the entries shown.
    /// With a single entry it is preselected at index 0; otherwise nothing is preselected.
    /// </summary>
    private void StartSendToDeviceSelection()
    {
      List<SelectionItemData> send2devmodes = SendToDeviceModes;
      SelectionPage page = new SelectionPage(Localization.Text(IDS.SendeAnsGeraet), SelectionPageMode.Default,
        send2devmodes, send2devmodes.Count == 1 ? 0 : -1, SendToDeviceSelected);
      Navigation.PushModalAsync(page, true);
    }


    private void SendToDeviceSelected(object sender, SelectedItemChangedEventArgs e)
    {
      if (MainThread.IsMainThread)
      {
        DoSendToDeviceSelected(e);
      }
      else
      {
        MainThread.BeginInvokeOnMainThread(() =>
        {
          DoSendToDeviceSelected(e);
        });
      }
    }

    /// <summary>
    /// A missing selection, an unknown mode or a failed cast returns to the menu without a rebuild.
    /// The configuration and boot paths may first open a password page.
    /// </summary>
    private void DoSendToDeviceSelected(SelectedItemChangedEventArgs e)
    {
      if ((e.SelectedItemIndex >= 0) && (e.SelectedItem != null))
      {
        try
        {
          SelectionItemData data = (SelectionItemData)e.SelectedItem;
          switch ((LoadFileMode)data.Data)
          {
            case LoadFileMode.Configuration:
              StartSendConfiguration();
              break;

            case LoadFileMode.Extension:
              ShowOpenFilePicker(LoadFileMode.Extension);
              break;

            case LoadFileMode.Boot:
              StartDeviceBoot(true);
              break;

            default:
              CloseModalPageAndReturnToMainPage(false);
              break;
          }
        }
        catch
        {
          CloseModalPageAndReturnToMainPage(false);
        }
      }
      else
      {
        CloseModalPageAndReturnToMainPage(false);
      }
    }

    #endregion

    #region Configuration

    /// <summary>
    /// The password page opens on top of the selection page, whose close then pops both. Without a
    /// password, the selection page is closed first and the restart warning follows on the main
    /// thread.
    /// </summary>
    private void StartSendConfiguration()
    {
      if (mctrl.LoggerManager.PasswordNeeded)
      {
        mctrl.Pages.Current = ProgPageID.Password;
        PasswordPage page = new PasswordPage(mctrl.LoggerManager.Password, SendConfigurationPasswordPageClosed);
        Navigation.PushModalAsync(page, true);
      }
      else
      {
        CloseModalPageAndReturnToMainPage(false);
        if (MainThread.IsMainThread)
        {
          ShowConfigurationWarning();
        }
        else
        {
          MainThread.BeginInvokeOnMainThread(() =>
          {
            ShowConfigurationWarning();
          });
        }
      }
    }


    /// <summary>
    /// The close comes first so that the warning and the picker start from the menu state. Only OK
    /// leads on to the warning.
    /// </summary>
    private void SendConfigurationPasswordPageClosed(object sender, PageClosedEventArgs e)
    {
      CloseModalPageAndReturnToMainPage(true);

      if (e.Result == ProgPageResult.OK)
      {
        if (MainThread.IsMainThread)
        {
          ShowConfigurationWarning();
        }
        else
        {
          MainThread.BeginInvokeOnMainThread(() =>
          {
            ShowConfigurationWarning();
          });
        }
      }
    }


    /// <summary>
    /// A Yes answer opens the file picker limited to .kfg files; the file is then read in
    /// LoadAndSendConfiguration. A No answer or an exception ends the flow quietly.
    /// </summary>
    private async void ShowConfigurationWarning()
    {
      try
      {
        if (await DisplayAlert(Localization.Text(IDS.Konfiguration), Localization.Text(IDS.Neustartwarnung), Localization.Text(IDS.Ja), Localization.Text(IDS.Nein)))
        {
          if (MainThread.IsMainThread)
          {
            ShowOpenFilePicker(LoadFileMode.Configuration);
          }
          else
          {
            MainThread.BeginInvokeOnMainThread(() =>
            {
              ShowOpenFilePicker(LoadFileMode.Configuration);
            });
          }
        }
      }
      catch
      {
      }
    }


    /// <summary>
    /// The .kfg file is read on a worker and closed whatever the result. The menu returns, and the
    /// outcome is judged on the main thread in ConfigurationLoaded, using the file's full path for
    /// alert titles.
    /// </summary>
    private void LoadAndSendConfiguration(NORDELIX.DL.IOUtils.File file)
    {
      NORDELIX.DL.Logger logger = mctrl.LoggerManager.GetLogger();

      Task.Factory.StartNew(() =>
      {
        KfgFile kfgFile = new KfgFile();
        bool loaded = kfgFile.ReadFile(file);
        file.Close();

        CloseModalPageAndReturnToMainPage(true);

        if (MainThread.IsMainThread)
        {
          ConfigurationLoaded(file.FullName, kfgFile, loaded);
        }
        else
        {
          MainThread.BeginInvokeOnMainThread(() =>
          {
            ConfigurationLoaded(file.FullName, kfgFile, loaded);
          });
        }
      });
    }


    /// <summary>
    /// The file is accepted when the user holds boot rights or its serial number matches the
    /// logger's exactly. Several fields open a selection page where every entry's Data points to
    /// the same KfgFile and the first is preselected. One field is used at once, and zero fields
    /// end the flow without a message.
    /// </summary>
    private void ConfigurationLoaded(string path, KfgFile kfgFile, bool loaded)
    {
      if (loaded)
      {
        NORDELIX.DL.Logger logger = mctrl.LoggerManager.GetLogger();
        if (mctrl.Settings.UserBootRights || kfgFile.Params.SerialNumber.CompareTo(logger.SerialNumber) == 0)
        {
          if (kfgFile.Fields.Count > 1)
          {
            List<SelectionItemData> items = new List<SelectionItemData>();
            for (int i = 0; i < kfgFile.Fields.Count; i++)
            {
              KfgFileField field = kfgFile.Fields[i];
              items.Add(new SelectionItemData()
              {
                Data = kfgFile,
                Title = field.ShortText,
                Detail = field.DateAsString("-")
              });
            }
            SelectionPage selectionpage = new SelectionPage(Localization.Text(IDS.Konfiguration),
              SelectionPageMode.Default, items, 0, ConfigurationSelected);
            Navigation.PushModalAsync(selectionpage, true);
          }
          else if (kfgFile.Fields.Count == 1)
          {
            kfgFile.SelectedIndex = 0;
            CheckConfiguration(kfgFile);
          }
        }
        else
        {
          DisplayAlert(System.IO.Path.GetFileName(path), Localization.Text(IDS.FalscheKonfigurationsdatei), Localization.Text(IDS.Ok));
        }
      }
      else
      {
        DisplayAlert(System.IO.Path.GetFileName(path), Localization.Text(IDS.Dateilesefehler), Localization.Text(IDS.Ok));
      }
    }


    /// <summary>
    /// The chosen index is written into the shared KfgFile, so SelectedField then returns that
    /// field. Any exception ends the flow without a message.
    /// </summary>
    private void ConfigurationSelected(object sender, SelectedItemChangedEventArgs e)
    {
      try
      {
        if ((e.SelectedItemIndex >= 0) && (e.SelectedItem != null))
        {
          SelectionItemData data = (SelectionItemData)e.SelectedItem;
          KfgFile kfgFile = (KfgFile)data.Data;
          kfgFile.SelectedIndex = e.SelectedItemIndex;
          if (MainThread.IsMainThread)
          {
            CheckConfiguration(kfgFile);
          }
          else
          {
            MainThread.BeginInvokeOnMainThread(() =>
            {
              CheckConfiguration(kfgFile);
            });
          }
        }
      }
      catch
      {
      }
    }


    /// <summary>
    /// The field is used only if it exists, belongs to the logger's device class and converts into
    /// the configurator. Only changes with the Configuration ID and Changed set are collected. They
    /// are sent with restart, reconnect and ApplyAlways. If no field differs from the device,
    /// nothing is sent and no message appears.
    /// </summary>
    private void CheckConfiguration(KfgFile kfgFile)
    {
      NORDELIX.DL.Logger logger = mctrl.LoggerManager.GetLogger();
      Configurator config = logger.Device.PrepareParameterisation();
      KfgFileField field = kfgFile.SelectedField;
      if ((field != null) && (logger.DevClass == field.DevClass) &&
        field.ConvertToDeviceData(kfgFile.Params, config))
      {
        // create the parameter change list
        ParameterisationEventArgs args = new ParameterisationEventArgs()
        {
          ApplyAlways = true
        };
        List<NORDELIX.DL.Parameterisation.Info> changes = config.Compare(logger.Device);
        foreach (NORDELIX.DL.Parameterisation.Info change in changes)
        {
          if (change.ID == NORDELIX.DL.Parameterisation.ID.Configuration && change.Changed)
          {
            args.Changes.Add(change);
          }
        }

        if (args.Changes.Count > 0)
        {
          args.Restart = true;
          args.Reconnect = true;
          if (MainThread.IsMainThread)
          {
            StartParameterisation(args);
          }
          else
          {
            MainThread.BeginInvokeOnMainThread(() =>
            {
              StartParameterisation(args);
            });
          }
        }
      }
      else
      {
        DisplayAlert(Localization.Text(IDS.Konfiguration), Localization.Text(IDS.UngueltigeParameter), Localization.Text(IDS.Ok));
      }
    }

    #endregion

    #region ModemConfig

    /// <summary>
    /// Same pattern as StartConfig, but with the modem's own password flag and password.
    /// </summary>
    private void StartModemConfig()
    {
      if (mctrl.Pages.Current == ProgPageID.Main)
      {
        if (mctrl.LoggerManager.ModemPasswordNeeded)
        {
          mctrl.Pages.Current = ProgPageID.Password;
          PasswordPage page = new PasswordPage(mctrl.LoggerManager.ModemPassword, ModemPasswordPageClosed);
          Navigation.PushModalAsync(page, true);
        }
        else
        {
          ShowModemPage();
        }
      }
    }


    /// <summary>
    /// The close comes first so that ShowModemPage's check on the menu state passes. Only OK opens
    /// the modem page.
    /// </summary>
    private void ModemPasswordPageClosed(object sender, PageClosedEventArgs e)
    {
      CloseModalPageAndReturnToMainPage(true);

      if (e.Result == ProgPageResult.OK)
      {
        ShowModemPage();
      }
    }


    private void ShowModemPage()
    {
      if (mctrl.Pages.Current == ProgPageID.Main)
      {
        mctrl.Pages.Current = ProgPageID.Modem;
        ModemPage page = new ModemPage(ModemPageClosed);
        Navigation.PushModalAsync(page, true);
      };
    }


    /// <summary>
    /// OK with changes sends them to the iModem device type without restart or reconnect. The page
    /// is closed without a rebuild because a progress page follows. Every other outcome returns
    /// with a rebuild.
    /// </summary>
    private void ModemPageClosed(object sender, ParameterisationEventArgs e)
    {
      if (e.Result == ProgPageResult.OK)
      {
        if (e.Changes.Count > 0)
        {
          CloseModalPageAndReturnToMainPage(false);
          e.Restart = false;
          e.Reconnect = false;
          e.DeviceType = NORDELIX.DL.DeviceType.iModem;
          StartParameterisation(e);
        }
        else
        {
          CloseModalPageAndReturnToMainPage(true);
        }
      }
      else
      {
        CloseModalPageAndReturnToMainPage(true);
      }
    }

    #endregion

    #region MenuButtons

    /// <summary>
    /// One tile of the main menu. Title and Text raise PropertyChanged on each set, so localized
    /// captions update live. ID and Symbol are fixed when BuildMainMenu creates the item.
    /// </summary>
    public class MenuButtonData : INotifyPropertyChanged
    {
      private string title;
      private string text;

      /// <summary>
      /// Starts with an empty handler, so the event has at least one subscriber even before the UI
      /// binds.
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged = delegate { };

      public MenuButtonData(MainMenuButtonID AID, string ASymbol)
      {
        ID = AID;
        Symbol = ASymbol;
      }

      public MainMenuButtonID ID { get; set; }

      public string Title
      {
        get
        {
          return title;
        }
        set
        {
          title = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Title"));
        }
      }

      public string Text
      {
        get
        {
          return text;
        }
        set
        {
          text = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Text"));
        }
      }

      public string Symbol { get; set; }
    }


    /// <summary>
    /// Tile and flow IDs used by BuildMainMenu, SetMainMenuCaptions and DoMainMenuButtonTapped.
    /// Extension and Boot have tap cases but are reached through the SendToDevice selection
    /// instead, because BuildMainMenu adds neither as a tile.
    /// </summary>
    public enum MainMenuButtonID
    {
      Connect = 0,
      OpenFile = 1,
      SaveFile = 2,
      ReadData = 3,
      Config = 4,
      Extension = 5,
      SendToDevice = 6,
      DORREVAN = 7,
      Evaluation = 8,
      Online = 9,
      EMail = 10,
      Logbook = 11,
      Boot = 12,
      Modem = 13
    }

    #endregion
  }
}
