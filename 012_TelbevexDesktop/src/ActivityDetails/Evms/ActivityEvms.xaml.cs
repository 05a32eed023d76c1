/*
 * Hosts the activity EVMS lines. It creates one ActivityEvmsViewModel over Tools.AE, binds it as
 * DataContext and passes the public Load, ShowSample and LoadInstanceAsync calls through to it
 * unchanged. Its add and remove button handlers call the model's async line methods.
 */
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.Business.Evms;
using Telbevex.Base.Objects;
using Telbevex.UI.Core;
using Telbevex.UI.Core.ActivityDetails;

namespace Telbevex.Desktop.ActivityDetails.Evms
{
    public partial class ActivityEvms : UserControl
    {
        /// <summary>
        /// Created together with the control, so every load, sample and instance call acts on the
        /// same bound model.
        /// </summary>
        private readonly ActivityEvmsViewModel _vm = new ActivityEvmsViewModel(Tools.AE);

        public ActivityEvms()
        {
            this.InitializeComponent();
            this.DataContext = _vm;
        }

        public void Load(System.Collections.Generic.IEnumerable<ActivityEvmsRowModel> rows, bool isSample = false)
        {
            _vm.Load(rows, isSample);
        }

        public void ShowSample(double actualHours, EvTechnique technique, ActivityInstance.State state)
        {
            _vm.ShowSample(actualHours, technique, state);
        }

        public System.Threading.Tasks.Task LoadInstanceAsync(int instanceId, int projectId, double actualHours,
            EvTechnique technique, ActivityInstance.State state)
        {
            return _vm.LoadInstanceAsync(instanceId, projectId, actualHours, technique, state);
        }

        private async void OnAddLine(object sender, RoutedEventArgs e)
        {
            await _vm.AddLineAsync();
        }

        private async void OnRemoveLine(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = sender as FrameworkElement;
            if (button == null)
                return;

            // The clicked button's DataContext is taken as the row; a sender that is not an
            // element, or a context that is not a row view model, ends the handler without doing
            // anything.
            ActivityEvmsRow_VM row = button.DataContext as ActivityEvmsRow_VM;
            if (row == null)
                return;

            await _vm.RemoveLineAsync(row);
        }
    }
}
