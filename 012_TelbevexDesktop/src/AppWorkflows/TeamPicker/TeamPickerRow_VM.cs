namespace Telbevex.Desktop.AppWorkflows.TeamPicker {
  using System.ComponentModel;
  using System;
  using Telbevex.Base.Objects;

  /// <summary>
  /// One Team in the picker: ticked when selected, disabled (greyed) when it is already added.
  /// </summary>
  public sealed class TeamPickerRow_VM : INotifyPropertyChanged {
    private bool _isSelected;

    /// <summary>
    /// Team is not checked for null; Name reads from it on every access.
    /// </summary>
    public TeamPickerRow_VM(Team team, bool alreadyAdded) {
      Team = team;
      AlreadyAdded = alreadyAdded;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>Fires only when the selection of the row actually changes.</summary>
    public event EventHandler SelectionChanged;

    /// <summary>The Team the row stands for.</summary>
    public Team Team { get; }

    /// <summary>
    /// A null D shows as an empty name rather than failing the binding.
    /// </summary>
    public string Name => Team.D ?? string.Empty;

    /// <summary>True when this Team is already added.</summary>
    public bool AlreadyAdded { get; }

    /// <summary>False for an already-added row: it stays listed, greyed, and is not pickable.</summary>
    public bool IsPickable => !AlreadyAdded;

    /// <summary>Already-added Teams are shown ticked and greyed.</summary>
    public bool ShowsTicked => IsSelected || AlreadyAdded;

    public bool IsSelected {
      get => _isSelected;
      set {
        // Setting true on an already-added row is forced to false, so such a row can never count
        // as selected even when the ListBox tries to select it.
        bool v = value && IsPickable;
        // Equal values return early, so SelectionChanged fires only on a real change and setting
        // twice does nothing.
        if (v == _isSelected) return;
        _isSelected = v;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
        // ShowsTicked depends on IsSelected and must be raised with it or the checkbox would lag.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowsTicked)));
        SelectionChanged?.Invoke(this, EventArgs.Empty);
      }
    }
  }
}
