using Material.Icons;
using Material.Icons.WPF;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base;
using Telbevex.UI.Core.ActivityDetails;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.ResequenceItems;

namespace Telbevex.Desktop.ActivityDetails
{
    /// <summary>One row of the re-sequence list. The DataContext is the attachment it represents.</summary>
    public partial class ResequenceAttachmentRow : UserControl
    {
        public ResequenceAttachmentRow()
        {
            InitializeComponent();
        }

        /// <summary>The 1-based position shown on the badge. A pure function of order, so it's set after
        /// every reorder rather than living on the attachment itself.</summary>
        public int Number
        {
            // Write-only: the badge is the only place the number is kept.
            set { lblNumber.Text = value.ToString(); }
        }

    }

    /// <summary>
    /// Resequences an activity's attachments: drag the rows into the wanted order, then Save.
    /// Save is disabled until the order actually changes, so cancelling is the default and stray
    /// drags can't persist anything.
    /// </summary>
    public partial class ResequenceAttachmentsWindow : CustomChromeLibrary.CustomChromeWindow
    {
        readonly AttachmentsViewModel _vm;
        readonly string _originalOrder;

        public ResequenceAttachmentsWindow(AttachmentsViewModel vm)
        {
            InitializeComponent();
            _vm = vm;

            int i = 0;
            // Rows start in the view model's order, with order 0, 1, 2 and so on.
            foreach (var file in _vm.OrderedAttachments)
            {
                var row = new ResequenceAttachmentRow { DataContext = file };
                ArrangePanel.SetOrder(row, i++);
                arrangePanel.Children.Add(row);
            }
            lblCount.Text = $"{arrangePanel.Children.Count} attachments";
            RefreshNumbers();
            // Snapshot taken after rows are added, so any later difference means the user moved
            // something.
            _originalOrder = CurrentOrder();

            arrangePanel.OrderChanged += (_, _) =>
            {
                RefreshNumbers();
                // Dragging a row away and back makes the order equal again, which turns Save off
                // once more.
                var changed = CurrentOrder() != _originalOrder;
                btnSave.IsEnabled = changed;
                lblChanged.Visibility = changed ? Visibility.Visible : Visibility.Collapsed;
            };

            btnSave.Click += OnSave_Click;
        }

        void RefreshNumbers()
        {
            foreach (ResequenceAttachmentRow row in arrangePanel.Children)
            {
                row.Number = ArrangePanel.GetOrder(row) + 1;
            }
        }

        /// <summary>Order-aware so two saves of the same arrangement don't look different to each other.</summary>
        string CurrentOrder()
        {
            var parts = new List<string>();
            foreach (FrameworkElement child in arrangePanel.Children)
            {
                // Example: a row at order 2 named "a.pdf" gives "2:a.pdf". Rows with the same name
                // at the same order can't be told apart.
                parts.Add($"{ArrangePanel.GetOrder(child)}:{(child.DataContext as AttachmentFileObject)?.DisplayName}");
            }
            // Sorted so the string depends only on order and name, not on where each child sits in
            // the collection. The sort is by text, so "10:" comes before "2:", which is fine for
            // an equality check.
            parts.Sort();
            return string.Join("|", parts);
        }

        async void OnSave_Click(object sender, RoutedEventArgs e)
        {
            // Disabled during the save so a second click can't start another one.
            btnSave.IsEnabled = false;
            try
            {
                var ordered = new List<(AttachmentFileObject File, int Serial)>();
                foreach (FrameworkElement child in arrangePanel.Children)
                {
                    // Serials are 1-based, matching the badge numbers.
                    ordered.Add(((AttachmentFileObject)child.DataContext, ArrangePanel.GetOrder(child) + 1));
                }

                if (await _vm.SaveSequenceAsync(ordered))
                {
                    DialogResult = true;
                }
                else
                {
                    // Save stays available after a failed save so the user can try again.
                    btnSave.IsEnabled = true;
                }
            }
            catch
            {
                btnSave.IsEnabled = true;
                throw;
            }
        }
    }
}
