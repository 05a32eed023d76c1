/*
 * Dialog that edits a hyperlink block stored in a DataAtt. Init shows the display text from D and
 * the URL from the first system attribute's DataRec. GetResult writes both back into that same
 * object, so callers read it only after OK has set DialogResult to true.
 */
using Telbevex.Base.Objects;
using CustomChromeLibrary;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.GeneralControls.ActivityTemplates
{
  /// <summary>
  /// Interaktionslogik für EditHyperlinkBlockWindow.xaml
  /// </summary>
  public partial class EditHyperlinkBlockWindow : CustomChromeWindow
  {
    DataAtt _da;

    public EditHyperlinkBlockWindow()
    {
      InitializeComponent();
      btnCancel.Click += OnBtnCancel_Click;
      btnOk.Click += OnBtnOk_Click;
    }

    public void Init(DataAtt da)
    {
      this._da = da;

      // Creates an empty DataRec when none exists, so the URL read below and the write in
      // GetResult both have a record to use.
      if (da.SystemAtts[0].DataRec == null) da.SystemAtts[0].DataRec = new Telbevex.Base.Objects.DataRec();

      this.txtText.Text = da.D;
      this.txtText.Focus();

      this.txtURL.Text = da.SystemAtts[0].DataRec.vString();
      this.txtText.Focus();
    }

    public async Task<DataAtt> GetResult()
    {
      // Keeps no more than 250 characters, so a 300-character entry is stored as its first 250.
      _da.D = txtText.Text.Substring(0, Math.Min(txtText.Text.Length, 250));
      _da.SystemAtts[0].DataRec.v = txtURL.Text;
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
