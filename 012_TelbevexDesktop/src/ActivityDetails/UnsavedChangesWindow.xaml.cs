/*
 * Asks the user whether to save, discard or keep editing unsaved changes, and returns the answer
 * as an UnsavedChangesRules.Choice. Ask is the only way to create the window: it builds the
 * message from the changed-field count and the kind of leaving, then shows the window modally over
 * its owner. It reads the stored choice once Show returns.
 */
using System.Windows;
using Telbevex.Base.ViewModels.ActivityDetails;

namespace Telbevex.Desktop.ActivityDetails
{
    public partial class UnsavedChangesWindow : CustomChromeLibrary.CustomChromeWindow
    {
        /// <summary>
        /// Starts as Cancel, so closing the window without pressing a button reports Cancel.
        /// </summary>
        UnsavedChangesRules.Choice _choice = UnsavedChangesRules.Choice.Cancel;

        UnsavedChangesWindow(string message)
        {
            InitializeComponent();
            Title = "Unsaved changes";
            txtBody.Text = message;

            btnSave.Click += (s, e) => Finish(UnsavedChangesRules.Choice.Save);
            btnDiscard.Click += (s, e) => Finish(UnsavedChangesRules.Choice.Discard);
            btnCancel.Click += (s, e) => Finish(UnsavedChangesRules.Choice.Cancel);
        }

        void Finish(UnsavedChangesRules.Choice choice)
        {
            _choice = choice;
            // Save and Discard set this to true and Cancel sets it to false; callers read _choice
            // rather than this flag.
            DialogResult = choice != UnsavedChangesRules.Choice.Cancel;
        }

        public static UnsavedChangesRules.Choice Ask(Window owner, int changedFields, UnsavedChangesRules.Leaving leaving)
        {
            var w = new UnsavedChangesWindow(UnsavedChangesRules.Question(changedFields, leaving));
            CustomChromeLibrary.ModalDialog.Show(w, owner);
            return w._choice;
        }
    }
}
