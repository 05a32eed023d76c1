using Telbevex.Base.Business;
using Telbevex.Base.Business.Xer;
using Telbevex.Desktop.WBS.Network;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.TreeMVVM;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using CustomChromeLibrary;

namespace Telbevex.Desktop.Dashboard.NetworkMap
{
	/// <summary>
	/// Network canvas of a dependency map. Pan/zoom comes from the network panel; "Fit" re-fits.
	/// </summary>
	public partial class NetworkMapControl : UserControl
	{
		/// <summary>
		/// Bound to the DataContext; null until a NetworkMap_VM is set, so every handler checks it
		/// before use.
		/// </summary>
		private NetworkMap_VM _vm;
		/// <summary>
		/// Set once and never cleared, so saved maps load at most once per control even if
		/// visibility or DataContext change again.
		/// </summary>
		private bool _autoLoaded;

		public NetworkMapControl()
		{
			InitializeComponent();

			// The tree sets its own item style, which hides an implicit one, so the map menu joins
			// that style here, as the WBS tree's row style does.
			var mapItemStyle = new Style(typeof(TreeViewItem), mapTree.dtvw.ItemContainerStyle);
			mapItemStyle.Setters.Add(new Setter(ContextMenuProperty, FindResource("MapItemMenu")));
			mapTree.dtvw.ItemContainerStyle = mapItemStyle;
			cboEdge.ItemsSource = Enum.GetValues<EdgeKind>();
			cboPattern.ItemsSource = Enum.GetValues<LinkPattern>();

			btnFit.Click += (_, _) => netPanel.FitToWindow();
			netPanel.NodeActivated += OnSetNodeActivated;
			btnBackToSets.Click += (_, _) => _vm?.BackToSets();
			btnNewMap.Click += OnNewMapClick;
			// Clicking a map leaf makes it the editable active map and — the expensive part — reads
			// its node details. Maps are header-only until opened, so hydrate on demand before making
			// it active, and show a progress window. A folder click changes nothing.
			mapTree.dtvw.SelectedItemChanged += async (_, e) =>
			{
				// Only leaves carry a map; folder clicks and clicks before a view model is
				// attached fall through and leave the active map unchanged.
				if (e.NewValue is MapTreeNode_VM node && node.IsLeaf && _vm is not null)
				{
					// A map that is already hydrated opens straight away with no progress window.
					if (node.Map is { } map && !map.IsHydrated)
					{
						var prog = new NetworkMapProgressDialog("Opening map", $"Loading the node details for “{node.Map.Name}”.") { Owner = Window.GetWindow(this) };
						prog.Show();
						// On cancel the handler returns before ActiveEditMap is set, so the
						// previously active map stays in place; the finally still closes the
						// window.
						try { await _vm.EnsureHydratedAsync(node.Map, prog.Progress, prog.Token); }
						catch (OperationCanceledException) { return; }
						catch (Exception ex) { Display.Notify("Open map failed", ex.Message, Display2.Category.Error); return; }
						finally { prog.Close(); }
					}
					// Set after hydration so the editor and visuals never see a header-only map.
					_vm.ActiveEditMap = node.Map;
					_vm.RefreshActiveMapVisuals();
				}
			};
			btnExpand.Click += OnExpandClick;
			btnSaveMap.Click += OnSaveMapClick;
			btnDeriveSchedule.Click += OnDeriveScheduleClick;
			btnImportXer.Click += OnImportXerClick;
			btnDeleteNode.Click += (_, _) => _vm?.RemoveSelectedNode();
			txtNodeTitle.TextChanged += OnNodeKnobChanged;
			// Click comes after the binding has written IsGate, so the recompute sees the new value.
			chkGate.Click += OnNodeKnobChanged;
			chkShowWeights.Click += (_, _) => _vm?.OnNodeEdited();
			// The weight is written on leaving the box, so a half-typed "0." is not turned back into "0".
			txtNodeWeight.LostFocus += (_, _) => { if (_vm?.SelectedNode is not null) _vm.OnNodeWeightEdited(); };
			btnDeleteLinker.Click += (_, _) => _vm?.RemoveSelectedLinker();
			cboPattern.SelectionChanged += OnLinkerKnobChanged;
			cboEdge.SelectionChanged += OnLinkerKnobChanged;
			txtLag.TextChanged += OnLinkerKnobChanged;

			DataContextChanged += OnDataContextChanged;
			// Covers the case where DataContext arrives while the panel is hidden; loading waits
			// until it becomes visible.
			IsVisibleChanged += (_, _) => TryAutoLoadSavedMaps();   // first time the panel is shown
			// Rendering again on Loaded lets the fit run once the panel has real dimensions.
			Loaded += (_, _) => RenderResolved();
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Unhook the old view model first, so a replaced one no longer triggers renders on
			// this control.
			if (_vm is not null) { _vm.GraphChanged -= RenderResolved; }
			_vm = DataContext as NetworkMap_VM;
			if (_vm is not null)
			{
				_vm.GraphChanged += RenderResolved;
				// A modal name prompt, used when saving a map under a name.
				_vm.SaveNamePrompt = map =>
				{
					var dlg = new NetworkMapNameDialog("Save network map", map.Name, showTypeChoice: false);
					// Null means the prompt was cancelled.
					return CustomChromeLibrary.ModalDialog.Show(dlg) == true ? dlg.MapName : null;
				};
				// Load the saved maps the first time the panel is shown.
				TryAutoLoadSavedMaps();
			}
			// Runs even when the new DataContext is not a NetworkMap_VM; RenderResolved returns
			// early in that case.
			RenderResolved();
		}

		/// <summary>
		/// Loads saved maps the <b>first</b> time the panel is actually shown. Maps stay header-only
		/// until opened; a map's node details are hydrated on demand when it is opened for editing.
		/// </summary>
		private void TryAutoLoadSavedMaps()
		{
			// The flag is set before the async load starts, so a second visibility or DataContext
			// change cannot start a second load while the first is still running.
			if (_autoLoaded || _vm is null || !IsVisible) { return; }
			_autoLoaded = true;
			// Fire-and-forget: this method never awaits the load, so it does not block the caller.
			_ = _vm.LoadSavedMapsAsync();
		}

		/// <summary>Resolves the <see cref="MapItem_VM"/> for a context-menu item under the right-click target.</summary>
		private static MapItem_VM MapFromSender(object sender) => (sender as FrameworkElement)?.DataContext is MapTreeNode_VM node ? node.Map : null;

		/// <summary>Renames the map/folder under the right-click target.</summary>
		private void OnRename(object sender, RoutedEventArgs e)
		{
			if (_vm is null || NodeFromSender(sender) is not { } node) { return; }
			// A leaf without a map and a folder that is not persisted both fall through and
			// nothing is renamed.
			if (node.IsLeaf && node.Map is not null)
			{
				var dlg = new NetworkMapNameDialog("Rename map", node.Map.Name, showTypeChoice: false);
				if (CustomChromeLibrary.ModalDialog.Show(dlg) == true) { _ = _vm.RenameMapAsync(node.Map, dlg.MapName); }
			}
			else if (node.IsPersistedFolder)
			{
				var dlg = new NetworkMapNameDialog("Rename folder", node.Name, showTypeChoice: false);
				if (CustomChromeLibrary.ModalDialog.Show(dlg) == true) { _ = _vm.RenameFolderAsync(node, dlg.MapName); }
			}
		}

		/// <summary>Saves the right-clicked map, making it the active map first.</summary>
		private async void OnMapSave(object sender, RoutedEventArgs e)
		{
			if (MapFromSender(sender) is not { } map || _vm is null) { return; }
			// The clicked item is made active before saving, because the save only acts on
			// ActiveEditMap.
			_vm.ActiveEditMap = map;                      // the context menu's parent nav may not be the selected item
			await _vm.SaveActiveMapAsync();
		}

		/// <summary>Deletes the right-clicked map (with confirmation) or folder.</summary>
		private async void OnDeleteItem(object sender, RoutedEventArgs e)
		{
			if (_vm is null || NodeFromSender(sender) is not { } node) { return; }
			if (node.IsLeaf && node.Map is not null)
			{
				// Only maps ask for confirmation; persisted folders are deleted straight away.
				if (MessageBox.Show($"Delete map “{node.Map.Name}”?\nThis removes it from this project.",
					"Delete map", MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK) { return; }
				await _vm.DeleteMapAsync(node.Map);
			}
			else if (node.IsPersistedFolder)
			{
				await _vm.DeleteFolderAsync(node);
			}
		}

		/// <summary>Adds a folder under the right-click target.</summary>
		private void OnAddFolder(object sender, RoutedEventArgs e)
		{
			if (_vm is null || NodeFromSender(sender) is not { } node) { return; }
			var dlg = new NetworkMapNameDialog("New folder", "New folder", showTypeChoice: false);
			if (CustomChromeLibrary.ModalDialog.Show(dlg) == true) { _ = _vm.AddFolderAsync(node, dlg.MapName); }
		}

		/// <summary>Exports the right-clicked map to a JSON file (a full round-trippable map).</summary>
		private async void OnExportJson(object sender, RoutedEventArgs e)
		{
			if (MapFromSender(sender) is not { } map || _vm is null) { return; }
			try
			{
				// Called without progress or cancellation; the file dialog only opens once
				// hydration finishes, so the export always contains the node details.
				await _vm.EnsureHydratedAsync(map);                  // map reads are deferred — hydrate before exporting
				var dlg = new Microsoft.Win32.SaveFileDialog
				{
					Filter = "Json Files (*.json)|*.json|All Files (*.*)|*.*",
					FileName = SafeFileName(map.Name) + ".json",
				};
				if (dlg.ShowDialog() != true) { return; }
				File.WriteAllText(dlg.FileName, NetworkMapJson.ToJson(map));
				// The counts are read after hydration, so they match what was written to the file.
				Display.Notify("Dependency Map", $"Exported “{map.Name}” ({map.Nodes.Count} nodes · {map.Linkers.Count} linkers) to\n{dlg.FileName}", Display2.Category.Success);
			}
			catch (Exception ex)
			{
				Display.Notify("Export failed", ex.Message, Display2.Category.Error);
			}
		}

		/// <summary>Imports one-or-many JSON map files as peers under "My maps".</summary>
		private void OnImportJson(object sender, RoutedEventArgs e)
		{
			if (_vm is null) { return; }
			var dlg = new Microsoft.Win32.OpenFileDialog
			{
				Filter = "Json Files (*.json)|*.json|All Files (*.*)|*.*",      // a map is one JSON object
				Multiselect = true,
			};
			if (dlg.ShowDialog() != true) { return; }
			int imported = 0;
			// Each file is imported on its own: one bad file shows an error and the rest still
			// import.
			foreach (var file in dlg.FileNames)
			{
				// imported is only incremented when the import does not throw, so the summary
				// counts successes only.
				try { _vm.ImportMapFromJson(File.ReadAllText(file)); imported++; }
				catch (Exception ex) { Display.Notify("Import failed", Path.GetFileName(file) + ": " + ex.Message, Display2.Category.Error); }
			}
			// When nothing succeeded, only the per-file errors are shown.
			if (imported > 0)
			{
				const string header = "Dependency Map";
				Display.Notify(header, $"Imported {imported} map{(imported == 1 ? "" : "s")} under “My maps” — unsaved until you Save.", Display2.Category.Success);
			}
		}

		private static string SafeFileName(string name)
		{
			var bad = Path.GetInvalidFileNameChars();
			// A null name falls back to "map". Each invalid file-name character becomes '_', e.g.
			// "A/B:C" → "A_B_C".
			var sb = new StringBuilder(name ?? "map");
			foreach (var c in bad) { sb.Replace(c, '_'); }
			return sb.ToString();
		}

		/// <summary>Context menu: cuts the right-clicked item.</summary>
		private void OnCut(object sender, RoutedEventArgs e)
		{
			if (NodeFromSender(sender) is { } node) { _vm?.CutItems(new[] { node }); }
		}

		/// <summary>Context menu: pastes into the right-clicked container.</summary>
		private async void OnPaste(object sender, RoutedEventArgs e)
		{
			if (NodeFromSender(sender) is { } node && _vm is not null) { await _vm.PasteIntoAsync(node); }
		}

		/// <summary>Context menu: resequences the right-clicked item's items.</summary>
		private async void OnResequence(object sender, RoutedEventArgs e)
		{
			if (NodeFromSender(sender) is { } node && _vm is not null) { await _vm.ResequenceAsync(node); }
		}

		/// <summary>Context menu: re-derives the Work Classes folders and moves the saved maps into them, with a progress window.</summary>
		private async void OnReorganiseFolders(object sender, RoutedEventArgs e)
		{
			if (_vm is null) { return; }
			// Runs without a clicked node: the whole set of saved maps is reorganised under "Work
			// Classes", whatever item was right-clicked.
			var prog = new NetworkMapProgressDialog("Reorganising into folders", "Re-deriving the Work Classes folders from your Activity Types and moving your saved maps into them. No maps are re-created.") { Owner = Window.GetWindow(this) };
			prog.Show();
			// No catch: a cancellation or failure is not handled here, only the progress window is
			// closed.
			try { await _vm.ReorganiseSavedMapsIntoFoldersAsync("Work Classes", prog.Progress, prog.Token); }
			finally { prog.Close(); }
		}

		/// <summary>Resolves the tree node a (right-click) menu item applies to.</summary>
		private static MapTreeNode_VM NodeFromSender(object sender) => (sender as FrameworkElement)?.DataContext as MapTreeNode_VM;

		/// <summary>Group context menu: include every map under the right-clicked group.</summary>
		private void OnGroupIncludeAll(object sender, RoutedEventArgs e)
		{ if (NodeFromSender(sender) is { } n) { n.IsActive = true; } }

		/// <summary>Group context menu: exclude every map under the right-clicked group.</summary>
		private void OnGroupExcludeAll(object sender, RoutedEventArgs e)
		{ if (NodeFromSender(sender) is { } n) { n.IsActive = false; } }

		/// <summary>Group context menu: expand the whole subtree.</summary>
		private void OnGroupExpandAll(object sender, RoutedEventArgs e)
		{ NodeFromSender(sender)?.SetExpandedRecursive(true); }

		/// <summary>Group context menu: collapse the whole subtree.</summary>
		private void OnGroupCollapseAll(object sender, RoutedEventArgs e)
		{ NodeFromSender(sender)?.SetExpandedRecursive(false); }

		// ---- persistence + create + import ----

		/// <summary>Opens the New-map dialog — name a new network map, or derive the maps from the Activity Types.</summary>
		private async void OnNewMapClick(object sender, RoutedEventArgs e)
		{
			if (_vm is null) { return; }
			var dlg = new NetworkMapNameDialog("New network map", _vm.SuggestedNewMapName, showTypeChoice: true);
			if (ModalDialog.Show(dlg) != true) { return; }
			// The dialog was opened with allowChoice: true, so it can return a request to build
			// from Activity Types instead of a plain name.
			if (dlg.IsActivityTypes)
			{
				// Build the network maps from the Activity Types and save every generated map,
				// with a progress display.
				var prog = new NetworkMapProgressDialog("Building & saving Activity Types maps", "Reading the Activity-Type tree (with weights), then saving every generated map. This can take a moment on a large project.") { Owner = Window.GetWindow(this) };
				prog.Show();
				try { await _vm.BuildFromActivityTypesAsync(dlg.MapName, prog.Progress, prog.Token); }
				finally { prog.Close(); }
			}
			else
			{
				// This only creates the map; nothing is saved until the user saves it.
				_vm.NewMap(dlg.MapName);
			}
		}

		/// <summary>Opens the Derive Schedule dialog on the view model.</summary>
		private void OnDeriveScheduleClick(object sender, RoutedEventArgs e)
		{
			if (_vm is null) { return; }
			new DeriveScheduleDialog(_vm) { Owner = Window.GetWindow(this) }.ShowDialog();
		}

		/// <summary>
		/// Import a Primavera P6 .xer as a read-only reference — parse off the UI thread, then open
		/// it in a viewer window.
		/// </summary>
		private async void OnImportXerClick(object sender, RoutedEventArgs e)
		{
			var dlg = new Microsoft.Win32.OpenFileDialog
			{
				Filter = "P6 XER export (*.xer)|*.xer|All Files (*.*)|*.*",
				Title = "Import a Primavera P6 schedule (read-only)",
			};
			if (dlg.ShowDialog() != true) { return; }

			try
			{
				// Both reading and schedule building run on a worker thread so a large file does
				// not freeze the UI; the tuple comes back to the UI thread after the await.
				var (doc, schedule, header) = await Task.Run(() =>
				{
					var d = XerReader.Read(dlg.FileName);
					return (d, XerSchedule.From(d), d.Header);
				});
				string name = System.IO.Path.GetFileName(dlg.FileName);
				// The current view model is handed to the viewer and may be null if no DataContext
				// is set.
				var win = new XerViewerWindow(new XerViewer_VM(doc, schedule, header, name, _vm), name);
				win.Show();
			}
			catch (Exception ex)
			{
				Display.Notify("P6 import", "Could not read the file:\n" + ex.Message, Display2.Category.Error);
			}
		}

		/// <summary>Saves the active edit map, with a progress + cancel dialog.</summary>
		private async void OnSaveMapClick(object sender, RoutedEventArgs e)
		{
			if (_vm is null) { return; }
			var prog = new NetworkMapProgressDialog("Saving map", "Reconciling this map's nodes, attributes and links against what's stored.") { Owner = Window.GetWindow(this) };
			prog.Show();
			try { await _vm.SaveActiveMapAsync(prog.Progress, prog.Token); }
			catch (OperationCanceledException) { }
			catch (Exception ex) { Display.Notify("Save failed", ex.Message, Display2.Category.Error); }
			finally { prog.Close(); }
		}

		/// <summary>Resolves the active map to live activities as an async op with a progress + cancel dialog.</summary>
		private async void OnExpandClick(object sender, RoutedEventArgs e)
		{
			if (_vm is null) { return; }
			var prog = new NetworkMapProgressDialog("Resolving to live activities", "Reading each group's real activities and composing the status-coloured network.") { Owner = Window.GetWindow(this) };
			prog.Show();
			try { await _vm.ResolveActiveMapAsync(prog.Progress, prog.Token); }
			catch (OperationCanceledException) { }
			catch (Exception ex) { Display.Notify("Resolve failed", ex.Message, Display2.Category.Error); }
			finally { prog.Close(); }
		}

		/// <summary>Drilling into a SET node: read its activities and draw its sub-network.</summary>
		private async void OnSetNodeActivated(NetworkNodeVisual n)
		{
			// Only set nodes can be drilled into; activations of nodes without a SetKey are
			// ignored.
			if (_vm is null || n?.SetKey is null) { return; }
			var prog = new NetworkMapProgressDialog("Opening set", $"Reading the activities in “{n.Title}” and drawing its sub-network.") { Owner = Window.GetWindow(this) };
			prog.Show();
			try { await _vm.DrillIntoSetAsync(n.SetKey, prog.Progress, prog.Token); }
			finally { prog.Close(); }
		}

		/// <summary>(Re)renders the network panel from the view model's graph; fits it in resolved mode.</summary>
		private void RenderResolved()
		{
			if (_vm is null) { return; }
			// Draws on every GraphChanged, in either mode.
			netPanel.Render(_vm.Nodes, _vm.Edges, _vm.Lanes, _vm.CanvasWidth, _vm.CanvasHeight);
			// Defer the fit until after layout so real panel dimensions are known.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				// Checked again when the queued fit runs, since the view model or mode may have
				// changed since it was queued. In author mode the user's pan and zoom are kept.
				if (_vm is not null && _vm.IsResolvedMode) { netPanel.FitToWindow(); }
			}), System.Windows.Threading.DispatcherPriority.Loaded);
		}

		/// <summary>The Linkers panel knobs (mode / edge subtype / lag) changed — write through to the selected link.</summary>
		private void OnLinkerKnobChanged(object sender, RoutedEventArgs e)
		{
			// One handler serves the combo boxes and the lag text; edits made with no linker
			// selected are ignored.
			if (_vm?.SelectedLinker is not null) { _vm.OnLinkerEdited(); }
		}

		/// <summary>The node editor’s Title / Gate controls changed — write through to the selected node.</summary>
		private void OnNodeKnobChanged(object sender, RoutedEventArgs e)
		{
			if (_vm?.SelectedNode is not null) { _vm.OnNodeEdited(); }
		}

		/// <summary>"Spreadsheet ›" — open the tabular node/link exchange for the selected node.</summary>
		private async void OnOpenNodeSpreadsheet(object sender, RoutedEventArgs e)
		{
			if (_vm is not null) { await _vm.OpenSelectedNodeSpreadsheetAsync(); }
		}

		/// <summary>Contents drag-over: accept only while a node is selected and the payload is recognised.</summary>
		private void OnContentsDragOver(object sender, DragEventArgs e)
		{
			// Accepted formats: "Telbevex.NetworkMap.PivotScopeList",
			// "Telbevex.NetworkMap.PivotScope" and "WBS_ActivityIds". The drop itself hands over
			// the whole data object without checking these again.
			bool ok = _vm?.SelectedNode is not null &&
				(e.Data.GetDataPresent("Telbevex.NetworkMap.PivotScopeList") ||
				 e.Data.GetDataPresent("Telbevex.NetworkMap.PivotScope") ||
				 e.Data.GetDataPresent("WBS_ActivityIds"));
			e.Effects = ok ? DragDropEffects.Copy : DragDropEffects.None;
			// Marked handled so no other element overrides the Copy/None effect.
			e.Handled = true;
		}

		/// <summary>Appends the dropped payload to the selected node.</summary>
		private void OnContentsDrop(object sender, DragEventArgs e)
		{
			if (_vm?.SelectedNode is not null) { _vm.AppendDropToNode(_vm.SelectedNode, e.Data); }
			e.Handled = true;
		}

		/// <summary>X on a row of the source list → remove just that member.</summary>
		private void OnRemoveSource(object sender, RoutedEventArgs e)
		{
			// The button's Tag is bound to the row item, so the row's type decides which remove
			// call runs.
			if (_vm?.SelectedNode is not null && (sender as FrameworkElement)?.Tag is NodeSourceRow row)
			{
				_vm.RemoveSourceFromNode(_vm.SelectedNode, row);
			}
		}

		/// <summary>X on a row of the activity list → remove just that added activity.</summary>
		private void OnRemoveActivity(object sender, RoutedEventArgs e)
		{
			if (_vm?.SelectedNode is not null && (sender as FrameworkElement)?.Tag is NodeActivityRow row)
			{
				_vm.RemoveAddedActivity(_vm.SelectedNode, row.Id);
			}
		}
	}

	/// <summary>
	/// Maps true to tab index 1 and false to 0 (and back), so a TabControl's SelectedIndex can
	/// follow a boolean.
	/// </summary>
	public sealed class BoolToTabIndexConverter : IValueConverter
	{
		public object Convert(object value, Type t, object p, System.Globalization.CultureInfo c) =>
			value is bool b && b ? 1 : 0;

		public object ConvertBack(object value, Type t, object p, System.Globalization.CultureInfo c) =>
			value is int i && i == 1;
	}
}
