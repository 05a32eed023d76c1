/*
 * A custom-chrome dialog window; Init passes initialisation on to the comments panel reached
 * through its csc element.
 */
using CustomChromeLibrary;
using System.ComponentModel;

namespace Telbevex.Desktop.ChangeActivityStatus2
{
    /// <summary>
    ///   Interaction logic for ChangeActivityStatusWindow.xaml
    /// </summary>
    public partial class ChangeActivityStatusWindow : CustomChromeWindow
    {
        public ChangeActivityStatusWindow()
        {
            InitializeComponent();
            this.Closing += ChangeActivityStatusWindow_Closing;
        }

        private void ChangeActivityStatusWindow_Closing(object? sender, CancelEventArgs e) {}

        public void Init()
        {
            // Init is separate from the constructor, so the comments panel is set up only when a
            // caller invokes it.
            csc.comments.Init();
        }
    }
}
