/*
 * Code-behind that hands its attachments control's file collection to a RaiseComments_VM once one
 * becomes its DataContext. Setup runs from both Loaded and DataContextChanged so it does not
 * matter which happens first, and the _inited flag keeps it to a single run.
 */
using Telbevex.Base;
using Telbevex.Desktop.GeneralControls;
using System.Buffers;
using System.Windows;
using System.Windows.Controls;
using System.Net.Http;
using Material.Icons;
using Material.Icons.WPF;
using LiveChartsCore.SkiaSharpView.WPF;
using LiveChartsCore;
using LiveChartsCore.Kernel.Sketches;
using Microsoft.Win32;
using System.Collections.Concurrent;
using Telbevex.Base.Business;
using ZXing.Common;
using Telbevex.WpfInterop;
using LiveChartsCore.Measure;
using Telbevex.UI.Core;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Desktop.GeneralControls.Attachments;
using Telbevex.Desktop.WorldUiInterop;
using Telbevex.WpfInterop;
using System.Windows.Controls;

namespace Telbevex.Desktop.RaiseActivityTab
{
    public partial class RaiseCommentsControl : UserControl
    {
        private bool _inited;

        public RaiseCommentsControl()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            DataContextChanged += (s, e) => EnsureInited();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            EnsureInited();
        }

        private void EnsureInited()
        {
            if (_inited)
                return;

            // A missing or differently typed DataContext leaves _inited false, so a later event
            // can retry.
            RaiseComments_VM vm = DataContext as RaiseComments_VM;
            if (vm == null)
                return;

            attachments.Init_NoObj(false);
            // The view model now holds this same collection, so files shown in the control are
            // what GetResults reads and Reset clears.
            vm.Files = attachments._files;
            _inited = true;
        }
    }
}
