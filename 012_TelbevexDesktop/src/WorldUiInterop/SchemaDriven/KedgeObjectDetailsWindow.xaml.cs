using Telbevex.Base.Kedge;
using Telbevex.Desktop.GeneralControls.WorkHistory;
using Telbevex.WpfInterop;
using CustomChromeLibrary;

namespace Telbevex.Desktop.WorldUiInterop.SchemaDriven;

/// <summary>
/// The World object viewer contextual window: one kedge NODE as its OWN resizable stock
/// window. A summary header over three tabs — Object (schema attribute grid), Hierarchies
/// (containment paths with chain jumps) and Work History.
/// </summary>
public partial class KedgeObjectDetailsWindow: CustomChromeWindow
	{
	KedgeSchema _schema = KedgeSchema.Empty;

	public KedgeObjectDetailsWindow ()
		{
		InitializeComponent ();
		// A relation jump opens a separate window under the same schema as this one.
		rels.OpenObjectRequested += id => Show ( id, _schema );
		}

	/// <summary>Opens the viewer for one node under the given schema.</summary>
	public static void Show ( int objId, KedgeSchema schema )
		{
		KedgeObjectDetailsWindow window = new () { _schema = schema };
		System.Windows.Window owner = System.Windows.Application.Current?.MainWindow;
		// An owner is set only when the main window is loaded, since an unloaded owner cannot be
		// assigned.
		if ( owner is { IsLoaded: true } ) window.Owner = owner;
		window.header.Init ( objId, schema );
		window.detail.Init ( objId, schema );
		window.rels.Init ( objId, schema );
		// Each panel's Init runs independently, so the window is shown at once and the panels fill
		// in as their loads complete.
		window.workHistory.InitAsync ( objId );
		window.Show ();
		}
	}
