using System;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.Dashboard.NetworkMap;

/// <summary>
/// Names a map when saving — or, for a NEW map, also offers the choice of a standard empty map vs an Auto
/// one. Returns the chosen name via <see cref="MapName"/> (DialogResult true), with the Auto choice via
/// <see cref="IsActivityTypes"/>.
/// </summary>
public partial class NetworkMapNameDialog : Window
{
    /// <param name="title">Dialog window title.</param>
    /// <param name="suggestedName">Pre-filled name (the map's current name).</param>
    /// <param name="showTypeChoice">True for a new map (shows the standard/Auto toggle); false for saving an existing one.</param>
    public NetworkMapNameDialog(string title, string suggestedName, bool showTypeChoice)
    {
        InitializeComponent();
        Title         = title;
        lblHeading.Text = showTypeChoice ? "Create a new map" : "Name this map";
        txtName.Text  = suggestedName ?? "";
        typePanel.Visibility = showTypeChoice ? Visibility.Visible : Visibility.Collapsed;
        btnOk.Content = showTypeChoice ? "Create" : "Save";

        // A blank or whitespace name keeps the dialog open and returns focus to the box, so
        // DialogResult true always comes with a non-blank name.
        btnOk.Click += (_, _) =>
        {
            if (string.IsNullOrWhiteSpace(txtName.Text)) { txtName.Focus(); return; }
            DialogResult = true;
        };
        // Selecting the suggested name on load lets the user overwrite it by typing right away.
        Loaded += (_, _) =>
        {
            txtName.Focus();
            txtName.SelectAll();
        };
    }

    /// <summary>The chosen map name.</summary>
    public string MapName => txtName.Text.Trim();

    /// <summary>True when the user chose the Auto (generated from the repository's activity types) option.</summary>
    public bool IsActivityTypes => rbAuto.IsChecked == true;
}
