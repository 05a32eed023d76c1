using System;
using Telbevex.Base.Objects;
using Telbevex.Base.External;
using Telbevex.Desktop.Interop;
using Telbevex.UI.Core.ActivityDetails.External;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using System.Windows.Controls;


namespace Telbevex.Desktop.WorldUiInterop
{
    public partial class AttachWorldObjectToActivity
    {
        /// <summary>
        /// Stays false until Init runs. In that state the control is used only to flag an invalid
        /// selection, and OK or Cancel disable it instead of assigning.
        /// </summary>
        private bool _initialised;
        private readonly AssignWorldObjectViewModel _vm = new(Tools.AE, CoreServices.Session, CoreServices.Notifications);

        public AttachWorldObjectToActivity()
        {
            InitializeComponent();
            search.CancelClicked += OnSearch_CancelClicked;
            search.OkClicked += OnSearch_OkClicked;
            // Status events are re-raised with this control as the sender, so hosts subscribe here
            // rather than to the view model.
            _vm.StatusChanged += (s, e) => StatusChanged?.Invoke(this, e); // surfaces the picker's save/per-file status to the host
        }

        public event EventHandler? StatusChanged;

        /// <summary>
        /// Initialises the control for the given activity and ruleset.
        /// This view hosts the search control; logic lives in
        /// AssignWorldObjectViewModel. Desktop-only globals (session,
        /// notification channel) are supplied via CoreServices.
        /// </summary>
        public void Init(ActivityInstance ai, ActivityRuleset ruleset)
        {
		    // The view model is initialised before the search control, so OK cannot reach
		    // AssignAsync without an activity and ruleset.
		    _vm.Init(ai, ruleset);
            _initialised = true;
            search.Init(false, false);
        }

        private void OnSearch_CancelClicked(object? sender, EventArgs e)
        {
            _vm.CancelClicked();
            if (!_initialised) IsEnabled = false; // was opened just to flag invalid selection
        }

        private async void OnSearch_OkClicked(object? sender, EventArgs e)
        {
            if (!_initialised)
            {
                _vm.ValidityCheck(); // re-checks validity with the files shown and pops the ruleset
                IsEnabled = false;
                return;
            }

            // Assigns whatever is selected at the moment of the click. The search control supplies
            // SelectedResults.
            await _vm.AssignAsync(search.SelectedResults);
        }
    }
}
