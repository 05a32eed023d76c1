/*
 * Asks a Yes/No question in a WPF window laid out like a classic message box: the stock question
 * icon sits beside wrapping text, above a right-aligned button bar. Ask is the entry point. When
 * no WPF Application exists it falls back to MessageBox.Show; otherwise it moves onto the UI
 * thread, picks an owner window, shows the dialog modally and returns Answer. The buttons and the
 * Y, N and Escape keys all go through Finish, which stores the result and closes the window.
 * Closing the window any other way leaves the default of No. Automation IDs are built from
 * AutomationIdRoot, so UI automation can find the dialog, the message and each button.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Telbevex.WpfInterop
{
  public sealed class QuestionWindow : Window
  {
    public const string AutomationIdRoot = "QuestionDialog";

    /// <summary>
    /// Win32 ID of the system question icon. It is passed to LoadIcon with a null module handle so
    /// the system icon is loaded.
    /// </summary>
    private const int IDI_QUESTION = 32514;

    [DllImport("user32.dll")]
    private static extern IntPtr LoadIcon(IntPtr hInstance, IntPtr lpIconName);

    /// <summary>
    /// Starts as No, so closing through the title bar or Alt+F4 reports No.
    /// </summary>
    private MessageBoxResult _answer = MessageBoxResult.No;

    public QuestionWindow(string caption, string content)
    {
      Title = caption;
      AutomationProperties.SetAutomationId(this, AutomationIdRoot);
      AutomationProperties.SetName(this, caption);

      WindowStyle            = WindowStyle.ToolWindow;
      ResizeMode             = ResizeMode.NoResize;
      SizeToContent          = SizeToContent.WidthAndHeight;
      ShowInTaskbar          = false;
      FontFamily             = SystemFonts.MessageFontFamily;
      FontSize               = SystemFonts.MessageFontSize;
      Background             = SystemColors.WindowBrush;
      Foreground             = SystemColors.WindowTextBrush;

      // Classic MessageBox message area: stock question icon beside the message text.
      Image icon = new()
      {
        Source            = QuestionIcon(),
        Width             = 32,
        Height            = 32,
        VerticalAlignment = VerticalAlignment.Top,
        Margin            = new Thickness(0, 0, 10, 0)
      };

      // MaxWidth with wrapping caps the text width at 420, so SizeToContent makes a long message
      // taller rather than wider.
      TextBlock message = new()
      {
        Text              = content,
        TextWrapping      = TextWrapping.Wrap,
        MaxWidth          = 420,
        VerticalAlignment = VerticalAlignment.Center,
        Style             = null // bypass implicit styles.
      };
      AutomationProperties.SetAutomationId(message, AutomationIdRoot + ".Message");
      AutomationProperties.SetName(message, content);

      DockPanel dialogContent = new()
      {
        Margin        = new Thickness(24, 22, 30, 22),
        LastChildFill = true
      };
      // The icon is added only if it loaded. Without it, the message is the only child and fills
      // the panel.
      if (icon.Source != null)
      {
        DockPanel.SetDock(icon, Dock.Left);
        dialogContent.Children.Add(icon);
      }
      dialogContent.Children.Add(message);

      Button yes = MakeButton("_Yes", "Yes", MessageBoxResult.Yes);
      // IsDefault lets Enter trigger Yes from anywhere in the window.
      yes.IsDefault = true;
      Button no  = MakeButton("_No",  "No",  MessageBoxResult.No);

      StackPanel buttons = new()
      {
        Orientation         = Orientation.Horizontal,
        HorizontalAlignment = HorizontalAlignment.Right,
        Margin              = new Thickness(10, 11, 10, 11)
      };
      buttons.Children.Add(yes);
      buttons.Children.Add(no);

      // Classic command area: buttons sit on 3-D-faced (ControlColor) background.
      Border buttonBar = new() { Background = SystemColors.ControlBrush, Child = buttons };

      // The button bar is docked to the bottom and added first, so the content panel, added last,
      // fills the space above it.
      DockPanel layout = new() { MinWidth = 220 };
      DockPanel.SetDock(buttonBar, Dock.Bottom);
      layout.Children.Add(buttonBar);
      layout.Children.Add(dialogContent);
      Content = layout;

      PreviewKeyDown += OnPreviewKeyDown;
      // Focus goes to Yes only once the window has loaded, so the keyboard starts on the default
      // button.
      Loaded += (_, _) => yes.Focus();
    }

    public MessageBoxResult Answer => _answer;

    private Button MakeButton(string content, string name, MessageBoxResult result)
    {
      Button b = new()
      {
        Content = content,
        MinWidth = 88, MinHeight = 26,
        Padding = new Thickness(8, 1, 8, 1),
        Margin = new Thickness(10, 0, 0, 0),
        Style  = null // bypass implicit styles; keep stock Button (IsDefault).
      };

      AutomationProperties.SetName(b, name);
      AutomationProperties.SetAutomationId(b, AutomationIdRoot + "." + name);
      // Each button passes its own result to Finish, which stores it in _answer before closing.
      b.Click += (_, _) => Finish(result);
      return b;
    }

    private void Finish(MessageBoxResult result) { _answer = result; Close(); }

    /// <summary>
    /// PreviewKeyDown on the window sees keys before the focused button does, so Y, N and Escape
    /// work wherever focus is. Any key held with Ctrl, Shift or Alt is ignored here.
    /// </summary>
    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Plain key only: if a chord modifier is held, ignore
      if (Keyboard.Modifiers != ModifierKeys.None) return;

      if (e.Key == Key.Y)
      {
        e.Handled = true;
        Finish(MessageBoxResult.Yes); // "_Yes" access key is "y"
      }
      else if (e.Key == Key.N || e.Key == Key.Escape)
      {
        e.Handled = true;
        Finish(MessageBoxResult.No);
      }
    }

    /// <summary>
    /// Can be called from any thread. Off the UI thread, it calls itself again through
    /// Dispatcher.Invoke and blocks until the user answers.
    /// </summary>
    public static MessageBoxResult Ask(string caption, string content)
    {
      Application app = Application.Current;
      if (app == null) return MessageBox.Show(content, caption, MessageBoxButton.YesNo,
        MessageBoxImage.Question);

      if (!app.Dispatcher.CheckAccess())
        return app.Dispatcher.Invoke(() => Ask(caption, content));

      QuestionWindow dialog = new(caption, content);
      // The owner is the active window other than the dialog; failing that, the main window if it
      // is visible. With no owner, the dialog is centred on the screen.
      Window active = app.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive && !ReferenceEquals(x, dialog))
                      ?? (app.MainWindow is { IsVisible: true } main ? main : null);
      if (active != null)
      {
        dialog.Owner = active;
        dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
      }
      else
      {
        dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
      }

      // ShowDialog blocks until the window closes, by Finish or otherwise. Answer then holds the
      // chosen result or No.
      dialog.ShowDialog();
      return dialog.Answer;
    }

    /// <summary>
    /// Returns a frozen BitmapSource, or null when the handle is zero or conversion throws. On
    /// null, the constructor leaves the icon out.
    /// </summary>
    private static ImageSource QuestionIcon()
    {
      try
      {
        IntPtr iconHandle = LoadIcon(IntPtr.Zero, (IntPtr)IDI_QUESTION);
        if (iconHandle == IntPtr.Zero) return null;

        BitmapSource source = Imaging.CreateBitmapSourceFromHIcon(iconHandle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        source.Freeze();
        return source;
      }
      catch
      {
        return null;
      }
    }
  }
}
