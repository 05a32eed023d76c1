/*
 * Hosts a Workflow_VM as its data context and raises the tab event whenever that view model's
 * selected category changes.
 */
using System;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign
{
    public partial class Workflow
    {
        public event EventHandler? EnableDisableShowHideTabs;

        public Workflow_VM VM => (Workflow_VM)DataContext;

        public Workflow()
        {
            InitializeComponent();
        }

        public void Init(Workflow_VM vm)
        {
            DataContext = vm;

            // The handler is added on each Init call and never removed.
            vm.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Workflow_VM.SelectedCategory))
                    EnableDisableShowHideTabs?.Invoke(this, EventArgs.Empty);
            };
        }
    }
}
