/*
 * Code-behind for the inboxes view; it only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.Dashboard.Inboxes
    {
    public partial class Inboxes2Control : UserControl
        {
        public Inboxes2Control()
            {
            InitializeComponent();
            }
        }
    }
