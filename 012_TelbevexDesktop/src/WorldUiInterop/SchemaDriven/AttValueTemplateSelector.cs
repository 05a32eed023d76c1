using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.Objects;
using Telbevex.Desktop.Interop;
using Telbevex.Base.Kedge;
using Telbevex.Base.ViewModels.Data;
using Telbevex.Desktop.ActivityDetails.ActivityData;

namespace Telbevex.Desktop.WorldUiInterop.SchemaDriven;

/// <summary>
/// Picks the value rendering for a flattened kedge attribute row: a file path gets its
/// clickable <see cref="FilePathTemplate">clickable template</see>; everything else
/// defers to the shared typed picker so the kedge panel renders values exactly like the
/// activity page (numbers right-aligned, toggles, lists, identifier links, …). One
/// renderer, two trees — no duplicated value vocabulary.
/// </summary>
public sealed class AttValueTemplateSelector: DataTemplateSelector
	{
	/// <summary>
	/// One shared typed picker serves every row, so the kedge panel and the activity page choose
	/// value templates the same way.
	/// </summary>
	static readonly RowDataTemplateSelector Shared = new RowDataTemplateSelector ();

	/// <summary>The clickable file-path template (bound from the detail panel's resources).</summary>
	public DataTemplate FilePathTemplate { get; set; }

	public override DataTemplate SelectTemplate ( object item, DependencyObject container )
		{
		// Only file-path values arrive as a raw KedgeAttDisplay; every other value is a built cell
		// that goes to the shared picker.
		return item is KedgeAttDisplay ? FilePathTemplate : Shared.SelectTemplate ( item, container );
		}
	}

/// <summary>
/// One cell of the flattened kedge attribute list: the attribute's name/group, and the
/// value as a genuine <see cref="DataPanelRow_VM"/> cell (a built <c>DataAttRow_VM</c>
/// over the platform DataAtt) — read-only, just like the activity page — so the value
/// templates and converters (ListIndex indexes, PickLists list-fills, identifier links,
/// …) behave exactly as they do there. File-path values carry the raw
/// <see cref="KedgeAttDisplay"/> instead, rendered by the clickable file-path template.
/// </summary>
public sealed partial class KedgeAttRow
	{
	public KedgeAttRow ( KedgeAttDisplay att )
		{
		Att = att;
		// File paths keep the raw display so the hyperlink template can bind its Value; everything
		// else becomes a read-only typed cell.
		Value = att.IsFilePath ? (object) att : BuildCell ( att ).cell;
		}

	public KedgeAttDisplay Att { get; }
	public string Label => Att.Label;
	public string Group => Att.Group;

	/// <summary>The value cell: a <see cref="DataPanelRow_VM"/>, or the raw file-path display.</summary>
	public object Value { get; }

	/// <summary>
	/// Builds the platform DataAtt cell for a flattened kedge attribute: the value lands in
	/// its typed DataRec when <c>ReadsAs</c> accepts it for that type, and a value that fits
	/// no rendering degrades to String; pick lists ride on the att's PickListValues meta rec.
	/// Exposed so it can be unit-tested without a visual tree.
	/// </summary>
	internal static Telbevex.UI.Core.ActivityDetails.Data.DataPanelRow_VM BuildCell ( KedgeAttDisplay att )
		{
		// The raw value is preferred over the display value, and a null in both becomes an empty
		// string.
		string raw = att.RawValue ?? att.Value ?? "";
		// An unknown type name or NullType falls back to String; for example "integer" parses
		// case-insensitively to the Integer type.
		DataAtt.DataTypes typed = Enum.TryParse ( att.Type, true, out DataAtt.DataTypes t ) && t != DataAtt.DataTypes.None
			? t : DataAtt.DataTypes.String;
		// A value that fails to parse as its declared type is downgraded to String rather than
		// shown as a broken typed cell.
		if ( !ReadsAs ( typed, raw ) ) typed = DataAtt.DataTypes.String;

		DataAtt dataAtt = new ()
			{
			C = typed,
			D = att.Label,
			// Numeric/bool/path display types render their own handled branches (alignment,
			// toggle, attachment glyph); everything else is plain text — same as the importer.
			E = DataAtt.Category.ActivityTemplate
			};
		dataAtt.DataRec = new DataRec ( dataAtt.id, 0, typed, raw );

		if ( typed == DataAtt.DataTypes.PickList && !string.IsNullOrEmpty ( att.PickListValues ) )
			{
			// The pick list entries go into system att slot 2 so the list-fill converters can find
			// them.
			dataAtt.SystemAtts [2].DataRec = new DataRec ( 1003, 0, DataAtt.DataTypes.String, att.PickListValues );
			}

		// Read-only by design: the world store is an archive, authored here; the
		// activity-side media preview / browse buttons are gated on IsEditable too.
		return new Telbevex.UI.Core.ActivityDetails.Data.DataPanelRow_VM (
			new DataAttRow_VM ( dataAtt ) { isEditable = false },
			false, CoreServices.Session
			);
		}

	/// <summary>
	/// True when the raw text reads as a value of the type: numbers and money parse as numbers,
	/// booleans as true/false or 1/0, dates as tick counts; every other type and an empty value read.
	/// </summary>
	private static bool ReadsAs ( DataAtt.DataTypes type, string raw )
		{
		if ( string.IsNullOrEmpty ( raw ) ) return true;
		switch ( type )
			{
			case DataAtt.DataTypes.Numeric:
			case DataAtt.DataTypes.Currency:
				return double.TryParse ( raw, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _ );
			case DataAtt.DataTypes.Boolean:
				return bool.TryParse ( raw, out _ ) || raw == "0" || raw == "1";
			case DataAtt.DataTypes.Date:
				// A date value is a tick count (KedgeProjection.FormatValue), as the date cell reads it.
				return long.TryParse ( raw, NumberStyles.None, CultureInfo.InvariantCulture, out long ticks )
					&& ticks > DateTime.MinValue.Ticks && ticks < DateTime.MaxValue.Ticks;
			default:
				return true;
			}
		}
	}
