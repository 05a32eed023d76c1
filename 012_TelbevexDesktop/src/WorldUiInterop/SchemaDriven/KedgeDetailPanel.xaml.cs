using System.Diagnostics;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telbevex.Base.Objects;
using Telbevex.Base.Kedge;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.L4.Toolbox.AE.Schema;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.WorldUiInterop.SchemaDriven;

/// <summary>
/// The object-detail panel of the World object viewer: one kedge NODE's flattened
/// attributes as a two-column grid — name on the left, value on the right. This is the
/// object CONTENT, schema-given: names and order come from the channel via
/// <see cref="KedgeObjectReader" />; nothing is hardcoded in the XAML and nothing is a
/// platform object. It visualizes WHAT ONE NODE IS and STORES, together with the
/// hierarchy paths it is "Included In" and its files; with <see cref="FilesOnly" /> the
/// same panel shows only the node's files.
/// </summary>
public partial class KedgeDetailPanel: UserControl
	{
	/// <summary>
	/// When <c>true</c>, the panel renders only the node's files with each file's preview
	/// available; when <c>false</c> (the default) it renders the attribute two-column grid.
	/// </summary>
	public bool FilesOnly { get; set; }

	public KedgeDetailPanel ()
		{
		InitializeComponent ();
		}

	/// <summary>
	/// Loads and renders the node's flattened attributes plus its blob files
	/// (<see cref="KedgeBlobFileDisplay" />, grouped by source file). This panel shows every
	/// user (non-derived) <c>BlobFile</c> the node stores regardless of the channel's
	/// declared cardinality.
	/// </summary>
	public async void Init ( int objId, KedgeSchema schema )
		{
		try
			{
			// A fresh reader is built on every Init, so nothing read here outlives one call.
			KedgeObjectReader reader = new (GeneralContext.Tools, schema);
			if ( FilesOnly )
				{
				// Files tab: just the files (derived artifacts hidden), no grid/hierarchies.
				hierarchyPanel.Visibility = Visibility.Collapsed;
				attList.Visibility = Visibility.Collapsed;
				// The files-only mode uses just the context load and never reads the attribute
				// grid.
				List<KedgeBlobFileDisplay> files = new ( (await reader.LoadContextAsync ( objId )).Files );
				List<KedgeBlobFileDisplay> userFiles = files.FindAll ( f => !f.IsDerived );
				if ( userFiles.Count > 0 )
					{
					fileGroups.ItemsSource = KedgeProjection.GroupFilesBySource ( userFiles );
					derivedNote.Visibility = Visibility.Collapsed;
					// Re-parent the content out of filePanel so the object detail window can
					// host it in its own pane (a GroupBox header is meaningless there).
					if ( filePanel.Content is UIElement content )
						{
						filePanel.Content = null;
						filePanel.Visibility = Visibility.Collapsed;
						// After this move filePanel no longer holds the file list, so this path
						// depends on running only once per panel.
						root.Children.Add ( content );
						}
					}
				else
					{
					// With no user files the whole panel hides, so the host pane shows nothing
					// empty.
					Visibility = Visibility.Collapsed;
					}
				return;
				}
			// One load feeds both the grid (the displayed subset) and the "Files" box (every
			// declared file) — the file list lives in FILES, not as a junk grid row.
			var context = await reader.LoadDetailAsync ( objId );
			// Item4 of the detail tuple holds the attribute list, and its order is the schema
			// order kept in the grid.
			IReadOnlyList<KedgeAttDisplay> atts = context.Item4;
			List<KedgeAttDisplay> displayAtts = new (atts);

			// Remove the blob-manifest grid row only if the parsed manifest still has USER
			// (non-derived) files; if it is all derived, shredded, or malformed leave it as a harmless fallback.
			KedgeAttDisplay manifestRow = displayAtts.Find ( a => a.SchemaAttId == "blob-manifest" );
			// The manifest row is removed only when the Files box will actually list user files,
			// so its contents are never lost from view.
			if ( manifestRow != null && KedgeProjection.ParseBlobManifest ( manifestRow.Value ).Exists ( f => !f.IsDerived ) )
				{
				displayAtts.Remove ( manifestRow );
				}

			// Hierarchies: every Hierarchy path the node is "Included In". Hidden when absent.
			KedgeThingContext context1 = await reader.LoadContextAsync ( objId );
			ShowHierarchies ( context1.Hierarchies );
			List<KedgeBlobFileDisplay> files1 = new ( context1.Files );
			List<KedgeBlobFileDisplay> userFiles1 = files1.FindAll ( f => !f.IsDerived );
			if ( userFiles1.Count > 0 )
				{
				// Files grouped by their source file.
				fileGroups.ItemsSource = KedgeProjection.GroupFilesBySource ( userFiles1 );
				// This counts the derived files filtered out, for example 5 files with 2 user
				// files gives "+ 3 derived artifact(s)".
				int hidden = files1.Count - userFiles1.Count;
				derivedNote.Text = hidden > 0
					? $"+ {hidden} derived artifact(s) (page renders, text layers) stored with it — " +
					  "stages read those from the platform."
					: string.Empty;
				derivedNote.Visibility = hidden > 0 ? Visibility.Visible : Visibility.Collapsed;
				filePanel.Visibility = Visibility.Visible;
				}

			// Name / value / type, grouped by schema group title (Specification, Inspection, …) with
			// schema order kept, in a black-header table.
			ListCollectionView view = new (displayAtts.ConvertAll ( a => new KedgeAttRow ( a ) ));
			// Grouping by Group keeps the order items first appear in, so group headers follow
			// schema order.
			view.GroupDescriptions.Add ( new PropertyGroupDescription ( "Group" ) );
			attList.ItemsSource = view;
			}
		catch ( Exception x )
			{
			// Fail visibly inside the panel rather than throwing into the async-void
			// Window_Loaded host and crashing the desktop shell.
			attList.ItemsSource = new [] { new KedgeAttRow ( new KedgeAttDisplay (
				"Could not load", x.Message, "String", false, false, null, 0 ) ) };
			}
		}

	void ShowHierarchies ( IReadOnlyList<KedgeHierarchyPath> paths )
		{
		try
			{
			if ( paths == null || paths.Count <= 0 )
				{
				hierarchyPanel.Visibility = Visibility.Collapsed;
				return;
				}
			hierarchyList.ItemsSource = paths; // "Included In": each reachable Hierarchy path
			hierarchyPanel.Visibility = Visibility.Visible;
			}
		catch ( Exception )
			{
			hierarchyPanel.Visibility = Visibility.Collapsed; // never break the detail panel
			}
		}

	/// <summary>"Open file" on a node's blob file ROW: preview/launch that file's bytes in place.</summary>
	async void OnOpenBlobFile_Click ( object sender, RoutedEventArgs e )
		{
		// The button's Tag carries the row's file display; a click without one does nothing.
		if ( sender is not Button btn || btn.Tag is not KedgeBlobFileDisplay file ) return;
		// The button is disabled while the load runs to block a second concurrent open, and the
		// finally block enables it again.
		btn.IsEnabled = false;
		try
			{
			// The preview path is platform-shaped (FileName/ContainerPath/FileObjId): hand it
			// a BlobFile Obj loaded from the AE store by objid — the channel's file_obj_id.
			Obj blobFile = await Tools.AE.GetObjAsync ( file.BlobFileObjId );
			if ( blobFile is not BlobFile bf )
				{
				Display2.MessageDialog ( "Open file", $"BlobFile #{file.BlobFileObjId} could not be loaded from the AE store." );
				return;
				}
			// Datarecs before preview.
			await Tools.AE.GetSystemDataRecsAsync ( bf );
			await FileOperations.LoadFileContents_AE_TryCache ( bf, true );
			}
		catch ( Exception x )
			{
			Display2.MessageDialog ( "Open file", $"Could not open '{file.FileName}':\n{x.Message}" );
			}
		finally
			{
			btn.IsEnabled = true;
			}
		}

	/// <summary>
	/// Clicking a shredded-file path launches that sidecar file from disk (desktop builds).
	/// </summary>
	void OnFilePath_Click ( object sender, RoutedEventArgs e )
		{
		string path = (sender as Hyperlink)?.Tag as string;
		if ( string.IsNullOrWhiteSpace ( path ) ) return;
		try
			{
			// With shell execute the path opens in whatever application the OS associates with it.
			Process.Start ( new ProcessStartInfo ( path ) { UseShellExecute = true } );
			}
		catch ( Exception x )
			{
			Display2.MessageDialog ( "Open file", $"Could not open the path:\n{path}\n\n{x.Message}" );
			}
		}
	}
