/*
 * Lets the user edit the desktop connection settings. Init loads the stored authentication method
 * into three radio buttons and fills the host, API and checkbox fields from the persisted
 * application settings. Save writes them all back and persists them. Checking any radio button
 * re-evaluates whether the on-premises group is usable, so Init's selection also sets that group's
 * state.
 */
using System.Windows;
using System.Windows.Controls;
using Telbevex.Api.ActivityExchange.Session;

namespace Telbevex.Desktop.MainInterface;






using SettingsDesktop = Desktop.Properties.Settings;


public partial class AppConfigSettings : UserControl
{
  public AppConfigSettings()
  {
    this.InitializeComponent();
    // All three buttons share one handler, which reads rad1 itself rather than the sender, so the
    // group state follows whichever button ends up checked.
    this.rad1.Checked += new RoutedEventHandler(this.OnRad_Checked);
    this.rad2.Checked += new RoutedEventHandler(this.OnRad_Checked);
    this.rad3.Checked += new RoutedEventHandler(this.OnRad_Checked);
  }

  public void Init(PipelineBase.AuthMethods authMethod)
  {
    // An auth method not listed here leaves every button unchecked, and Save then stores that as
    // AzureB2CWithMSAL.
    switch (authMethod)
    {
      case PipelineBase.AuthMethods.AzureB2CWithMSAL:
        this.rad1.IsChecked = new bool?(true);
        break;
      case PipelineBase.AuthMethods.ActiveDirectory:
        this.rad2.IsChecked = new bool?(true);
        break;
      case PipelineBase.AuthMethods.SQL:
        this.rad3.IsChecked = new bool?(true);
        break;
    }
    this.txtAPI.Text = SettingsDesktop.Default.ApiHost;
    this.txtHost.Text = SettingsDesktop.Default.TelbevexHost;
    this.chkAdditionalLogging.IsChecked = new bool?(SettingsDesktop.Default.IsAdditionalLoggingEnabled);
    this.chkDirectConnection.IsChecked = new bool?(SettingsDesktop.Default.IsDirectConnectionEnabled);
  }

  public async Task Save()
  {
    // rad2 is tested before rad3, with AzureB2CWithMSAL as the fallback, and the choice is
    // persisted as the enum's integer value in AppConfig.
    PipelineBase.AuthMethods authMethods = this.rad2.IsChecked.GetValueOrDefault() ? PipelineBase.AuthMethods.ActiveDirectory : (this.rad3.IsChecked.GetValueOrDefault() ? PipelineBase.AuthMethods.SQL : PipelineBase.AuthMethods.AzureB2CWithMSAL);
    SettingsDesktop.Default.AppConfig = (int)authMethods;
    SettingsDesktop.Default.ApiHost = this.txtAPI.Text;
    SettingsDesktop.Default.TelbevexHost = this.txtHost.Text;
    SettingsDesktop.Default.IsAdditionalLoggingEnabled = this.chkAdditionalLogging.IsChecked.Value;
    SettingsDesktop.Default.IsDirectConnectionEnabled = this.chkDirectConnection.IsChecked.Value;
    SettingsDesktop.Default.Save();
  }

  private void OnRad_Checked(object sender, RoutedEventArgs e)
  {
    if (this.rad1.IsChecked.GetValueOrDefault())
    {
      // With rad1 selected, the on-premises fields are dimmed to half opacity and disabled
      // together; any other choice restores them.
      this.grpOnPremises.Opacity = 0.5;
      this.grpOnPremises.IsEnabled = false;
    }
    else
    {
      this.grpOnPremises.Opacity = 1.0;
      this.grpOnPremises.IsEnabled = true;
    }
  }
}
