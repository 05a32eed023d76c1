/*
 * A configuration window whose tabs build their content lazily, the first time each tab is
 * selected. Each tab has one flag recording that its Init has started. The flag is set before the
 * await, so selecting the tab again while it is still loading does not start a second Init.
 */
using System;
using System.Windows.Controls;
using Telbevex.WpfInterop;
using CustomChromeLibrary;

namespace Telbevex.Desktop.TeamLeader.Configure;

public partial class ConfigureTeam : CustomChromeWindow
{
    private bool tiActivityStates_Loaded;
    private bool tiEmailOptions_Loaded;
    private bool tiPivotTrees_Loaded;
    private bool tiTeamMembers_Loaded;

    public ConfigureTeam()
    {
        InitializeComponent();
        tabs.SelectionChanged += Tabs_SelectionChanged;
        txtTitle.Text = "Configure Team";
    }

    private async void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            if (tabs.SelectedItem == tiActivityStates && !tiActivityStates_Loaded)
            {
                tiActivityStates_Loaded = true;
                await customiseStateLabels.Init();
            }

            if (tabs.SelectedItem == tiEmailOptions && !tiEmailOptions_Loaded)
            {
                tiEmailOptions_Loaded = true;
                await emailOptions.Init();
            }

            if (tabs.SelectedItem == tiTeamMembers && !tiTeamMembers_Loaded)
            {
                tiTeamMembers_Loaded = true;
                teamMembers.Init();
            }

            if (tabs.SelectedItem == tiPivotTrees && !tiPivotTrees_Loaded)
            {
                tiPivotTrees_Loaded = true;
                pivotTreeConfig.Init();
            }
        }
        catch (Exception ex)
        {
            Display.Notify("Init Error", ex.Message, Display2.Category.Error);
            return;
        }
    }

}
