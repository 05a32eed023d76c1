using System;
using System.Windows;
using System.Windows.Controls;
using Kedge = Telbevex.Base.Kedge;
// ReSharper disable AsyncVoidMethod
//===================================================================

namespace Telbevex.Desktop.WorldUiInterop.SchemaDriven{
/// <summary>
/// Icon + name + type header for a Kedge object inspector, with a one-line key-attribute summary under it.
/// </summary>
public partial class KedgeSummaryHeader : UserControl
{
  public KedgeSummaryHeader(){InitializeComponent();}

  /// <summary>Fires with the object's type label once it arrives.</summary>
  public event Action<string>? TypeLabelLoaded;
  /// <summary>Fires with the one-line key-attribute summary (null when none applies).</summary>
  public event Action<string?>? SummaryLoaded;

  /// <summary>
  /// Fills the header for one object; on failure the name line shows the error and the type and
  /// summary are cleared.
  /// </summary>
  public async void Init(int objId, Kedge.KedgeSchema schema)
  {
    try
    {
      var reader = new Telbevex.L4.Toolbox.AE.Schema.KedgeObjectReader(GeneralContext.Tools, schema);
      var (type, name, iconKind, atts) = await reader.LoadDetailAsync(objId);
      icon.Kind = MdiKindConverter.Parse(iconKind);
      txtName.Text = name;
      txtType.Text = type;
      var summary = Kedge.KedgeProjection.SummaryLine(atts);
      txtSummary.Text = summary ?? string.Empty;
      // Hides the summary line entirely when there is no summary, so no empty row is left.
      txtSummary.Visibility = summary == null ? Visibility.Collapsed : Visibility.Visible;
      // Not raised for an empty type, while SummaryLoaded is always raised, even with null.
      if (!string.IsNullOrEmpty(type)) TypeLabelLoaded?.Invoke(type);
      SummaryLoaded?.Invoke(summary);
    }
    catch (Exception ex)
    {
      icon.Kind = (Material.Icons.MaterialIconKind)196;
      txtName.Text = $"Could not load: {ex.Message}";
      txtType.Text = string.Empty;
      txtSummary.Visibility = Visibility.Collapsed;
    }
  }
}

/// <summary>Converts an icon-name string (Material MDI kind) to a <see cref="Material.Icons.MaterialIconKind"/>.</summary>
public sealed class MdiKindConverter : System.Windows.Data.IValueConverter
{
  /// <summary>
  /// Null, blank or unknown names all fall back to one fixed kind, so a binding never fails on a
  /// bad name.
  /// </summary>
  public static Material.Icons.MaterialIconKind Parse(string? name)
  {
    if (string.IsNullOrWhiteSpace(name) ||
        !Enum.TryParse<Material.Icons.MaterialIconKind>(name, out var kind))
      return (Material.Icons.MaterialIconKind)2859;
    return kind;
  }
  public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    => Parse(value as string);
  public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    => throw new NotSupportedException();
}

/// <summary>Null/empty string → <see cref="Visibility.Collapsed"/>, anything else → Visible.</summary>
public sealed class NullToVisibilityConverter : System.Windows.Data.IValueConverter
{
  public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    => value is string s && !string.IsNullOrEmpty(s) ? Visibility.Visible : Visibility.Collapsed;
  public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    => throw new NotSupportedException();
}
}
