/*
 * Dialog that edits the status and role linking a user to a parent object. The window builds an
 * EditUserStateAndRole_VM from the user and parent, makes it the DataContext of the inner control
 * ed, and listens to that control's Cancelled and Submitted events. Cancel closes with
 * DialogResult false. Submit creates a new Rel_Parent_User, updates the existing one when status
 * or role differ, or saves nothing, and then closes with DialogResult true. A failed save shows
 * the error and keeps the window open.
 */
using System;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.WpfInterop;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CustomChromeLibrary;

namespace Telbevex.Desktop.GeneralControls.Users
{
    /// <summary>
    /// Interaction logic for EditUserStateAndRole.xaml
    /// </summary>
    public partial class EditUserStateAndRole : UserControl
    {
        /// <summary>
        /// The control raises these from its two buttons and leaves all handling to whoever
        /// subscribes.
        /// </summary>
        public event EventHandler Cancelled;
        public event EventHandler Submitted;

        public EditUserStateAndRole()
        {
            InitializeComponent();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Cancelled?.Invoke(this, EventArgs.Empty);
        }

        private void BtnSubmit_Click(object sender, RoutedEventArgs e)
        {
            this.Submitted?.Invoke(this, EventArgs.Empty);
        }
    }


    /// <summary>
    /// Interaction logic for EditUserStateAndRoleWindow.xaml
    /// </summary>
    public partial class EditUserStateAndRoleWindow : CustomChromeWindow
    {
        public EditUserStateAndRoleWindow()
        {
            InitializeComponent();
            // Owned by the main window so it stays in front of it.
            Owner = Application.Current.MainWindow;
        }

        /// <summary>
        /// Must be awaited before the user interacts, since the view model, DataContext and event
        /// handlers are all set here; each call adds another pair of handlers.
        /// </summary>
        public async Task InitAsync(User user, Obj parent)
        {
            this.Title = "Edit User's Relationship '" + user.D + "'";

            var vm = new EditUserStateAndRole_VM();
            await vm.InitFromUserAndParentAsync(user, parent);
            // DataContext is assigned only after the view model has finished loading.
            ed.DataContext = vm;

            //----------------------------------------------------------------
            // Events
            //----------------------------------------------------------------
            ed.Cancelled += ((s, e) =>
            {
                // Setting DialogResult closes a window shown with ShowDialog.
                DialogResult = false;
            });
            ed.Submitted += OnSubmitted;
        }

        /// <summary>
        /// async void, since it is attached to an event.
        /// </summary>
        private async void OnSubmitted(object sender, EventArgs e)
        {
            var vm = (EditUserStateAndRole_VM)ed.DataContext;

            //----------------------------------------------------------------
            // VM state
            //----------------------------------------------------------------
            var new_state = vm.SelectedStatus;
            // With roles disabled the role is stored as 0, whatever was selected.
            var new_role = vm.RolesEnabled ? vm.SelectedRole : 0;

            // is this a new rel or updating an existing rel
            if (vm.Rel == null)
            {
                // new rel. Skip if no status
                if (new_state != Rel_Parent_User.enStatus.NoStatus)
                {
                    // create new Rel of correct type and
                    // save to db
                    try
                    {
                        // If GetRelTypeForParent gives no value, .Value throws inside the try and
                        // the message box reports it.
                        var new_rel = (Rel_Parent_User)Rel.RelFromType(Rel_Parent_User.GetRelTypeForParent(vm.Parent.A).Value);
                        new_rel.idP = vm.Parent.id;
                        new_rel.idC = vm.User.id;
                        new_rel.rtB = new_state;
                        new_rel.rtC = new_role;
                        await Tools.Telbevex.Create_Or_UpdateAsync(new_rel);
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show(ex.Message, "Error");
                        // Returning before DialogResult is set keeps the dialog open, so the user
                        // can retry or cancel.
                        return;
                    }
                }
            }

            // existing rel, update if role or
            // status has changed
            else if (new_state != vm.Rel.rtB || new_role != vm.Rel.rtC)
            {
                // This branch runs only when status or role changed; when neither did, nothing is
                // saved and the dialog still closes with true.
                var old_state = vm.Rel.rtB;
                var old_role = vm.Rel.rtC;
                try
                {
                    // Values are set before the save, so after a failure the old values
                    // are put back on the in-memory relation.
                    vm.Rel.rtB = new_state;
                    vm.Rel.rtC = new_role;
                    await Tools.Telbevex.Create_Or_UpdateAsync(vm.Rel);
                }
                catch (Exception ex)
                {
                    vm.Rel.rtB = old_state;
                    vm.Rel.rtC = old_role;
                    System.Windows.MessageBox.Show(ex.Message, "Error");
                    return;
                }
            }

            // all done
            this.DialogResult = true;
        }
    }
}
