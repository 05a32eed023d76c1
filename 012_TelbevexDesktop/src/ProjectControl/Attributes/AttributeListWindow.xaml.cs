/*
 * Dialog window that hosts the attribute list control. InitAsync loads the control in
 * attribute-list mode, not as a picker, and Cancel closes the dialog with a false result.
 */
using System.Threading.Tasks;
using System.Windows;
using Telbevex.Base.CompositeObjects.Tuples;
using CustomChromeLibrary;
using Telbevex.WpfInterop.List;

namespace Telbevex.Desktop.ProjectControl.Attributes
{
    public partial class AttributeListWindow : CustomChromeWindow
    {
        public AttributeListWindow()
        {
            InitializeComponent();
            btnCancel.Click += OnBtnCancel_Click;
        }

        public async Task InitAsync()
        {
            await attribs.InitAsync(true);
        }

        private void OnBtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
