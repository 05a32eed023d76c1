/*
 * A modal window that previews and then applies the sign-off team sync for one ruleset.
 * ShowForRuleset binds a new SyncSignoffTeams_VM, starts its preview pass and shows the dialog.
 * The Go button confirms with the user, runs the apply pass and closes with a true result, while
 * Cancel closes without one.
 */
using Telbevex.Base;
using Telbevex.Desktop.ProjectControl.Attributes;
using CustomChromeLibrary;
using Material.Icons;
using System.Windows;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign
{
   public partial class SyncSignoffTeamsWindow: CustomChromeWindow
   {
      public SyncSignoffTeamsWindow()
      {
         InitializeComponent();

         this.btnCancel.Click += BtnCancel_Click;
         this.btnGo.Click += BtnGo_Click;
      }

      public static bool ShowForRuleset(int rulesetId)
      {
         SyncSignoffTeamsWindow window = new SyncSignoffTeamsWindow();
         SyncSignoffTeams_VM vm = new SyncSignoffTeams_VM(rulesetId);

         window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
         window.DataContext = vm;

         // preview pass only: shows what would happen, changes nothing in the db
         vm.Go(false);

         // The preview is not awaited, so the dialog opens while it runs under the busy status set
         // in the VM constructor. The result is true only after an apply pass.
         return ModalDialog.Show(window, null).GetValueOrDefault();
      }

      private void BtnCancel_Click(object sender, RoutedEventArgs e)
      {
         this.Close();
      }

      private async void BtnGo_Click(object sender, RoutedEventArgs e)
      {
         SyncSignoffTeams_VM vm = (SyncSignoffTeams_VM)this.DataContext;

         // There is nothing to apply until the preview has counted a changing row.
         if(!vm.CanApply)
         {
            return;
         }

         if(!AttributeSetMessageWindow.Confirm("Are you sure?", Base.Business.SignoffSyncText.ConfirmMessage(vm.ChangingCount), "Apply", MaterialIconKind.Check, true, null))
         {
            return;
         }

         vm.Update_Busy_Status(true, "Applying...");

         await vm.Go(true);

         this.DialogResult = true;
      }
   }
}
