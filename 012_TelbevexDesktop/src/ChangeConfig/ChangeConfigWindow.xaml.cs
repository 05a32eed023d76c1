/*
 * A custom-chrome dialog window hosting the configuration-change control; Init passes
 * initialisation on to the comments panel reached through its csc element.
 */
using Telbevex.Desktop.ChangeConfig;
using CustomChromeLibrary;
using System.ComponentModel;

namespace Telbevex.Desktop.ChangeConfig
{
    /// <summary>
    /// Dialog hosting ChangeConfigControl.
    /// </summary>
    public partial class ChangeConfigWindow : CustomChromeWindow
    {
        public ChangeConfigWindow()
        {
            InitializeComponent();
            this.Closing += ChangeConfigWindow_Closing;
        }

        private void ChangeConfigWindow_Closing(object? sender, CancelEventArgs e) { }

        public void Init()
        {
            // This setup runs only when a caller invokes Init, not at construction.
            csc.comments.Init();
        }
    }
}
