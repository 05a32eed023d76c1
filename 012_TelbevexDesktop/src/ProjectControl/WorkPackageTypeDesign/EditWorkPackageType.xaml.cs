/*
 * Dialog window that either creates a work package type under a chosen node in a project, or edits
 * an existing type's name and description. Callers pick the mode with InitAdd or InitEditAsync
 * before showing the window. OK checks the name, writes the changes through the server calls and
 * sets DialogResult true; Cancel sets it false.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using CustomChromeLibrary;

namespace Telbevex.Desktop.ProjectControl.WorkPackageTypeDesign
{
   public partial class EditWorkPackageType : CustomChromeWindow
   {
      // ---------- State ----------
      private bool _isAdd;
      private Obj _project; // the Project — where the type will be created
      private Obj _parentNode; // the folder/window chosen as the create target
      private WorkPackageType _wpt; // the existing type, in edit mode

      public EditWorkPackageType()
      {
         InitializeComponent();
         Owner = Application.Current.MainWindow;
         btnCancel.Click += OnCancel_Click;
         btnOk.Click += OnOk_Click;
      }

      // ==========================================================
      // Public init methods — called by the owner before ModalDialog.Show
      // ==========================================================

      /// <summary>Add-Mode: creating a new type under parentNode within project.</summary>
      public void InitAdd(Obj project, Obj parentNode)
      {
         _isAdd = true;
         _project = project;
         // With no parent node, the project itself becomes the create target.
         _parentNode = parentNode ?? project;
         Title = "Add Work Package Type";
         txtName.Focus();
      }

      /// <summary>Edit-Mode: loading an existing work package type. The dialog
      /// opens showing the type's current name and description.</summary>
      public async Task InitEditAsync(WorkPackageType wpt)
      {
         _isAdd = false;
         _wpt = wpt;
         Title = "Edit Work Package Type";
         txtName.Text = wpt.D;
         // The system data is loaded before the description is read from the type. OK later writes
         // the description through the first entry of SystemAtts.
         await Tools.AE.GetSystemDataRecsAsync(wpt);
         txtDescription.Text = wpt.Description;
         txtName.SelectAll();
         txtName.Focus();
      }

      // ==========================================================
      // Button handlers
      // ==========================================================

      private void OnCancel_Click(object sender, RoutedEventArgs e)
      {
         DialogResult = false;
         Close();
      }

      private async void OnOk_Click(object sender, RoutedEventArgs e)
      {
         var name = (txtName.Text ?? string.Empty).Trim();
         if (name.Length == 0)
         {
            Display.Notify("Name required", "Please enter a name for the work package type.", Telbevex.WpfInterop.Display2.Category.Error);
            return;
         }

         // The window is disabled while the server calls run, so OK cannot be pressed twice. It is
         // re-enabled only on failure, because success closes the window.
         IsEnabled = false;

         try
         {
            if (_isAdd)
            {
               // A missing project or parent node is passed as id 0.
               await Tools.AE.CreateWorkPackageTypeAsync(name, txtDescription.Text, _project?.id ?? 0, _parentNode?.id ?? 0);
               Display.Notify("Created", $"Work package type '{name}' created.", Telbevex.WpfInterop.Display2.Category.Success);
            }
            else
            {
               // The name is sent to the server only when it has changed, and the local D is
               // updated only after that call succeeds.
               if (_wpt.D != name)
               {
                  await Tools.AE.UpdateObjDAsync(_wpt.id, _wpt.D, name);
                  _wpt.D = name;
               }
               // The description is written every time, even when unchanged, to the id of the
               // first system attribute.
               var attDesc = _wpt.SystemAtts[0];
               await Tools.AE.SetSystemAttStringAsync(_wpt.id, attDesc.id, txtDescription.Text ?? string.Empty);
               Display.Notify("Saved", $"Work package type '{name}' updated.", Telbevex.WpfInterop.Display2.Category.Success);
            }

            // DialogResult is set before Close, so the modal show returns true to the caller.
            DialogResult = true;
            Close();
         }
         catch (Exception ex)
         {
            IsEnabled = true;
            Display.Notify("Error", ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
         }
      }
   }
}
