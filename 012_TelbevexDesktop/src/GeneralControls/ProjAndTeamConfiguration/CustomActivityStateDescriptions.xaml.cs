/*
 * Lets the user edit, copy, paste, reset and save custom names and descriptions for the activity
 * states of the current project or team. Init sets a fresh CustomActivityStateDescriptions_VM as
 * DataContext, and every button handler reads its rows from there, so Init must run before the
 * buttons are used. Copy and Paste move names through the clipboard as serialised text keyed by
 * state index. Paste only changes the rows on screen. Nothing reaches storage until Save runs
 * SaveAsync on each row and then reloads the project or team node and resets its grouped states.
 */
using Telbevex.Base;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.UI.Core.Toolsets;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration
{
    /// <summary>
    /// Interaction logic for CustomActivityStateDescriptions.xaml
    /// </summary>
    public partial class CustomActivityStateDescriptions
    {
        public CustomActivityStateDescriptions()
        {
            InitializeComponent();

            this.btnCopy.Click += this.OnBtnCopy_Click;
            this.btnPaste.Click += this.OnBtnPaste_Click;
            this.btnReset.Click += this.OnBtnReset_Click;
            this.btnSave.Click += this.OnBtnSave_Click;
        }

        // Copies the names and descriptions of all states to the clipboard as text, without the icons.
        private void OnBtnCopy_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as CustomActivityStateDescriptions_VM;
            // Without a view model, or with no rows, the click does nothing, not even a
            // notification.
            if (vm == null || vm.Items == null || vm.Items.Count == 0) { return; }

            var names = new List<Telbevex.Base.Business.ActivityStateName>();
            foreach (var item in vm.Items)
            {
                // Names are trimmed and null becomes empty, so the serialised text holds no null
                // strings; the state index is the key that Paste matches on.
                names.Add(new Telbevex.Base.Business.ActivityStateName(item.StateIndex, (item.s1 ?? "").Trim(), (item.s2 ?? "").Trim()));
            }

            // Clipboard.SetText can throw when another process holds the clipboard; the failure is
            // reported and the success message is skipped.
            try
            {
                System.Windows.Clipboard.SetText(Telbevex.Base.Business.ActivityStateNamesJson.Serialise(names));
            }
            catch (System.Exception ex)
            {
                Display.Notify("Not copied", "The clipboard is busy. Try again. (" + ex.Message + ")", Telbevex.WpfInterop.Display2.Category.Error);
                return;
            }

            Display.Notify("Copied", names.Count + " activity state names copied. Open Customise Activity States in the other project or team, click Paste, then Save.", Telbevex.WpfInterop.Display2.Category.Info);
        }

        // Paste: reads the text clipboard, takes the names, reads the values into the rows already on screen.
        private void OnBtnPaste_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as CustomActivityStateDescriptions_VM;
            // An empty Items list is allowed here; it ends in the "none match" dialog below
            // because nothing gets filled.
            if (vm == null || vm.Items == null) { return; }

            string text = null;
            try
            {
                if (System.Windows.Clipboard.ContainsText()) { text = System.Windows.Clipboard.GetText(); }
            }
            catch (System.Exception) { /* a busy clipboard reads as nothing to paste */ }

            var copied = Telbevex.Base.Business.ActivityStateNamesJson.Parse(text);
            // A null result is treated as the clipboard holding no copied names, whatever text it
            // had.
            if (copied == null)
            {
                Telbevex.WpfInterop.Display2.MessageDialog("Nothing to paste", "The clipboard does not hold activity state names. Click Copy in Customise Activity States in the other project or team first.");
                return;
            }

            // Keyed by state index so each row looks up its copy directly; ToDictionary throws if
            // two copied entries share an index.
            var byIndex = copied.ToDictionary(name => name.Index);

            int filled = 0;
            foreach (var item in vm.Items)
            {
                // Rows without a matching index keep their current text. Example: copied indexes 1
                // to 5 and rows here with indexes 1 to 3 fill three rows and ignore 4 and 5.
                if (byIndex.TryGetValue(item.StateIndex, out var copiedState))
                {
                    // SetText raises change notifications so the edit boxes show the pasted text;
                    // values are not trimmed until Save.
                    item.SetText(copiedState.Name, copiedState.Description);
                    filled++;
                }
            }

            if (filled == 0)
            {
                Telbevex.WpfInterop.Display2.MessageDialog("Nothing to paste", "None of the copied state names match a state here.");
                return;
            }

            Display.Notify("Pasted", filled + " activity state names filled in. Click Save to keep them.", Telbevex.WpfInterop.Display2.Category.Info);
        }

        public async Task Init()
        {
           CustomActivityStateDescriptions_VM? vm = null;
           vm = new CustomActivityStateDescriptions_VM();
           this.DataContext = vm;
        }

        /// <summary>
        /// Puts every row back to its default name and description on screen only; Save then writes
        /// an empty value for each, since ChangeForValue stores a default as empty.
        /// </summary>
        private void OnBtnReset_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in ((CustomActivityStateDescriptions_VM)this.DataContext).Items)
            {
                item.Reset();
            }
        }

        private async void OnBtnSave_Click(object sender, RoutedEventArgs e)
        {
            // The control stays disabled while rows save and the node reloads, so a second click
            // cannot start an overlapping save.
            this.IsEnabled = false;

            var vm = (CustomActivityStateDescriptions_VM)this.DataContext;

            bool allSaved = true;
            // Rows save one after another, and a failed row does not stop the rest; it only clears
            // allSaved.
            foreach (var item in vm.Items)
            {
                if (!await item.SaveAsync()) { allSaved = false; }
            }

            // Reloads the project node for project access, otherwise the team node, so the newly
            // stored labels are read again.
            if (TelbevexConstants.HasProjectAccess(App.CurrentRole))
            {
                await App.CurrentScopeContainer.LoadProjAE();
            }
            else
            {
                await App.CurrentScopeContainer.LoadTeamAE();
            }

            // Runs after the reload so the grouped activity states are reset against the freshly
            // loaded node.
            App.CurrentScopeContainer.ResetGroupedActivityStates();

            this.IsEnabled = true;

            if (allSaved)
            {
                Display.Notify("Success", "Custom description for activity states saved successfully.", Telbevex.WpfInterop.Display2.Category.Info);
            }
            else
            {
                Display.Notify("Not saved", "One or more custom activity-state labels could not be saved. Reopen this tab to see what is stored.", Telbevex.WpfInterop.Display2.Category.Error);
            }
        }
    }
}
