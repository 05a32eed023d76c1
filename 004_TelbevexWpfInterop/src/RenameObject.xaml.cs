/*
 * Modal rename dialog. Init sets the owner and loads the object's D into the text box, selected
 * and focused. OK or Return closes it with DialogResult true, Cancel or Escape with false. The
 * caller then reads the edited text from NewValue.
 */
namespace Telbevex.WpfInterop
{
  using Telbevex.Base.Objects;
  using System.Windows;
  using System.Windows.Input;

  public partial class RenameObject : Window
  {
    private Obj _obj;

    public string NewValue
    {
      get { return this.txtName.Text; }
    }

    public RenameObject()
    {
      this.InitializeComponent();
      this.btnCancel.Click += new RoutedEventHandler(this.OnBtnCancel_Click);
      this.btnOk.Click += new RoutedEventHandler(this.OnBtnOk_Click);
      this.txtName.PreviewKeyDown += new KeyEventHandler(this.OnTxtName_PreviewKeyDown);
    }

    /// <summary>
    /// Call after construction and before showing, so that the owner and starting text are already
    /// in place.
    /// </summary>
    public void Init(Window owner, Obj obj)
    {
      this.Owner = owner;
      this._obj = obj;
      this.txtName.Text = obj.D;
      this.txtName.SelectAll();
      this.txtName.Focus();
    }

    private void OnBtnCancel_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;
      this.Close();
    }

    private void OnBtnOk_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = true;
      this.Close();
    }

    /// <summary>
    /// Return and Escape are caught in the preview phase, before the text box handles them. The
    /// click handlers are called with null arguments, which they do not read.
    /// </summary>
    private void OnTxtName_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        this.OnBtnOk_Click(null, null);
        e.Handled = true;
      }

      if (e.Key != Key.Escape)
        return;

      this.OnBtnCancel_Click(null, null);
      e.Handled = true;
    }
  }
}
