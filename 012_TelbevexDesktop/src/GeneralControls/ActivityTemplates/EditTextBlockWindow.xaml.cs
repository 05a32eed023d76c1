/*
 * Dialog that edits a text block. The text lives in the DataRec of the DataAtt's first system
 * attribute. GetResult writes the edit back into the same object, which callers read after OK sets
 * DialogResult to true.
 */
using Telbevex.Base.Objects;
using CustomChromeLibrary;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.GeneralControls.ActivityTemplates
{
  /// <summary>
  /// Interaktionslogik für EditTextBlockWindow.xaml
  /// </summary>
  public partial class EditTextBlockWindow : CustomChromeWindow
  {
    DataAtt _da;

    public EditTextBlockWindow()
    {
      InitializeComponent();
      btnCancel.Click += OnBtnCancel_Click;
      btnOk.Click += OnBtnOk_Click;
    }

    public void Init(DataAtt da)
    {
      this._da = da;

      // Creates an empty record when none exists, so the read below and the write in GetResult
      // both have a target.
      if (da.SystemAtts[0].DataRec == null) da.SystemAtts[0].DataRec = new Telbevex.Base.Objects.DataRec();
      this.txtText.Text = da.SystemAtts[0].DataRec.vString();
      this.txtText.Focus();
    }

    public async Task<DataAtt> GetResult()
    {
      // The label is fixed; only the record value carries what was typed.
      _da.D = "Text";
      _da.SystemAtts[0].DataRec.v = txtText.Text;
      return _da;
    }

    private async void OnBtnOk_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = true;
      this.Close();
    }

    private void OnBtnCancel_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }
  }
}
