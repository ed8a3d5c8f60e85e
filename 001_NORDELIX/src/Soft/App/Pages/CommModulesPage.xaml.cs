/*
 * Shows the communication modules from CPM.Comm.Modules in one of two modes. In Settings mode the
 * user can edit, add and delete modules. In Connect mode the user picks a module, and the page
 * closes with it. InitModuleList wraps the shared module list in a CommModuleCellList and routes
 * its selection and button callbacks back to this page. DeleteMode changes what the cell buttons
 * do.
 */
using NORDELIX.Com;
using NORDELIX.Sys;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORDELIX.Soft.App.Pages
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class CommModulesPage : ContentPage
   {
      #region Fields
      public CommModulePageMode PageMode;
      public EventHandler<CommModulePageEventArgs> OnClosed;
      public CommModuleCellList ModuleInfos;
      private ProgPageID pageid;
      private bool deletemode = false;
      #endregion
      #region Construction
      public CommModulesPage(CommModulePageMode pagemode, EventHandler<CommModulePageEventArgs> onClosed)
      {
         NavigationPage.SetHasNavigationBar(this, false);
         InitializeComponent();
         // Adds AppCore.PageTopPadding to whatever top padding the page already has once
         // InitializeComponent has run.
         Padding = new Thickness(Padding.Left, Padding.Top + AppCore.PageTopPadding, Padding.Right, Padding.Bottom);
         PageMode = pagemode;
         OnClosed = onClosed;
         pageid = ProgPageID.CommModules;
         BackgroundColor = AppColor.Background;
         ColViewModules.BackgroundColor = AppColor.Background;
         HeaderBar.BackgroundColor = AppColor.PageToolbar;
         LabelTitle.Text = PageMode == CommModulePageMode.Settings ? Localization.Text(IDS.Verbindungen) : Localization.Text(IDS.Verbinden);
         LabelTitle.TextColor = AppColor.PageToolbarText;
         MenuBar.BackgroundColor = AppColor.Background;
         MenuBar.IsVisible = PageMode == CommModulePageMode.Settings;
         // Must come after PageMode is assigned, because the cell button mode is chosen from it.
         InitModuleList();
         ColViewModules.ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem;
      }
      protected override bool OnBackButtonPressed()
      {
         ClosePage();
         // Returning true stops the default back navigation, so ClosePage alone decides how the
         // page goes away.
         return true;
      }
      private void BtnBackClicked(object sender, EventArgs e)
      {
         ClosePage();
      }
      private void BtnContinueClicked(object sender, EventArgs e)
      {
         ClosePage(ModuleInfos.SelectedItem?.Module);
      }
      private void ClosePage(CommModule module = null)
      {
         // Result is the module's ID, or -1 when the page is closed without a module, as with the
         // back buttons.
         var args = new CommModulePageEventArgs { Result = module == null ? -1 : module.ID, Module = module };
         // When the caller passed a handler, the page does not pop itself, and the handler is
         // expected to handle navigation.
         if (OnClosed == null)
            Navigation.PopModalAsync(true);
         else
            OnClosed(this, args);
      }
      private void CheckContinue()
      {
         // The Continue button appears only in Connect mode and only while a module is selected.
         BtnContinue.IsVisible = (PageMode == CommModulePageMode.Connect) && (ModuleInfos.SelectedItem != null);
      }
      private void InitModuleList()
      {
         ModuleInfos = new CommModuleCellList() { Modules = CPM.Comm.Modules };
         switch (PageMode)
         {
            case CommModulePageMode.Settings: ModuleInfos.ButtonMode = CommModuleCellButtonMode.Info; break;
            // In Connect mode the cell buttons are hidden when ProgSettings.LockedWhileConnecting
            // is set, and show Network otherwise.
            case CommModulePageMode.Connect: ModuleInfos.ButtonMode = ProgSettings.LockedWhileConnecting ? CommModuleCellButtonMode.None : CommModuleCellButtonMode.Network; break;
            default: ModuleInfos.ButtonMode = CommModuleCellButtonMode.None; break;
         }
         ModuleInfos.OnButtonClick = OnChangeModule;
         ModuleInfos.OnSelected = OnSelectModule;
         ColViewModules.ItemsSource = ModuleInfos.InitItems();
      }
      private void OnSelectModule(CommModuleCellData item)
      {
         // While delete mode is on, tapping a cell neither edits nor connects.
         if (DeleteMode) return;
         CheckContinue();
         if (item == null || item.Module == null) return;
         switch (PageMode)
         {
            case CommModulePageMode.Settings: EditModule(item.Module); break;
            // In Connect mode, selecting a module closes the page at once with that module, just
            // as Continue does.
            case CommModulePageMode.Connect: BtnContinueClicked(null, null); break;
         }
      }
      private void OnChangeModule(CommModuleCellData data)
      {
         if (DeleteMode)
            DeleteModule(data.Module);
         else
            EditModule(data.Module);
      }
      private void EditModule(CommModule module)
      {
         if (module == null) return;
         var page = new CommModuleEditPage(PageMode, module, ModuleEdited);
         Navigation.PushModalAsync(page, true);
      }
      private async void ModuleEdited(object sender, CommModulePageEventArgs e)
      {
         // The edit page is popped before its module is marked as favorite in the list.
         await Navigation.PopModalAsync(true);
         ModuleInfos.SetAsFavorite(e.Module);
      }
      private void Commando_Add(object sender, System.EventArgs e)
      {
         // The new module takes the next free ID from CPM.Comm. It is selected before editing so
         // that the Continue button reflects it.
         var newitem = ModuleInfos.AddNew(CPM.Comm.FindFreeID());
         ModuleInfos.SelectedItem = newitem;
         CheckContinue();
         EditModule(newitem.Module);
      }
      private bool DeleteMode
      {
         get { return deletemode; }
         set
         {
            // Delete mode can only be switched on in Settings mode, and any request in another
            // mode leaves it off.
            deletemode = value && ( PageMode == CommModulePageMode.Settings);
            if (ModuleInfos != null)
               ModuleInfos.ButtonMode = deletemode ? CommModuleCellButtonMode.Delete : CommModuleCellButtonMode.Info;
            BtnDelete.Background = deletemode ? AppColor.SelectedButton : Color.Transparent;
         }
      }
      private void Commando_ChangeDeleteMode(object sender, System.EventArgs e)
      {
         DeleteMode = !DeleteMode;
      }
      private void DeleteModule(CommModule module)
      {
         if (module == null) return;
         // A module whose ID CPM.Comm does not know is ignored. Otherwise it is removed from the
         // cell list and then from the shared module list at that index.
         var index = CPM.Comm.FindIndex(module.ID);
         if (index < 0) return;
         ModuleInfos.Delete(module);
         CPM.Comm.Modules.RemoveAt(index);
      }
      #endregion
   }
}
