/*
 * Scope_VM turns one pivot tree level scope into display text. Init fills ScopeText and the
 * ParamItems rows, and picks a loading path from _level.B and
 * GeneralContext.SupportsKedgeOperations. The world paths load a layer and the scope's Params
 * through GeneralContext.Tools, the Kedge paths read a catalog or a folder query, and the AE path
 * uses Tools.AE. Each row is a ScopeParam_VM, which shortens its texts for display but keeps the
 * full parameter text for its tooltip. Init clears ParamItems on every call but keeps _layer from
 * earlier calls.
 */
using Telbevex.Base.External;
using Telbevex.WpfInterop;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CT = Telbevex.Base.Objects.PivotTree;


namespace Telbevex.Desktop.GeneralControls.ConfigurePivotTree
{
	/// <summary>
	/// Display row for one scope parameter. The setters store texts whole and the getters shorten
	/// them: LayerText and ViewText over 20 characters return the first 20 plus "...", and
	/// ParamText over 50 returns 50 plus "...". A 25-character layer name therefore comes back as
	/// 23 characters, and null stays null.
	/// </summary>
	public class ScopeParam_VM : Base_VM
	{
		private string _paramText;
		public string LayerText
		{
			set;
			get
			{
				if (field?.Length > 20)
					return field.Substring(0, 20)+"...";
				return field;
			}
		}
		public string ViewText
		{
			get
			{
				if (field?.Length > 20)
					return field.Substring(0, 20) + "...";
				return field;
			}
			set;
		}
		public string ParamText
		{
			get
			{
				if (_paramText?.Length > 50) 
					return _paramText.Substring(0, 50)+"...";
				return _paramText;
			}
			set { _paramText = value; }
		}
		/// <summary>
		/// Returns the stored parameter text unshortened, so the tooltip shows what ParamText cuts
		/// off.
		/// </summary>
		public string ParamTextTooltip
		{
			get { return _paramText; }
		}
		public ScopeParam_VM(string layer, string caption)
		{
			LayerText = layer;
			ParamText = caption;
		}
		public ScopeParam_VM(string layer, string caption, string view)
		{
			LayerText = layer;
			ParamText = caption;
			ViewText = view;
		}
	}
	public partial class Scope_VM : Base_VM
	{
		private string _ScopeText;
		public CT.PivotTreeLevelScope _scope { get; private set; }
		public CT.PivotTreeLevel _level { get; private set; }
		public string ScopeText
		{
			get => _ScopeText;
			set 
			{
				_ScopeText = value;
				RaisePropertyChanged(nameof(ScopeText));
			}
		}
		/// <summary>
		/// Set to true only when Init cannot find the scope's layer, and Init never sets it back to
		/// false.
		/// </summary>
		public bool _errorOnInit = false;
		public System.Collections.ObjectModel.ObservableCollection<ScopeParam_VM> ParamItems { get; private set; } = new System.Collections.ObjectModel.ObservableCollection<ScopeParam_VM>();
		/// <summary>
		/// _layer persists across Init calls: the lookup below runs only while it is null, so a
		/// layer that was found once is reused.
		/// </summary>
		XObj _layer, _view;
		public Scope_VM(CT.PivotTreeLevel level, CT.PivotTreeLevelScope scope)
		{
			_level = level;
			_scope = scope;
		}
		/// <summary>
		/// Removes this scope from the Level_VM passed as the command parameter; any other
		/// parameter does nothing.
		/// </summary>
		[RelayCommand()]
		public async Task RemoveScopeClick(object param)
		{
			var l = param as Level_VM;
			if (l != null)
				l.ScopeItems.Remove(this);
		}

		public async Task Init()
		{
			// Cleared first so that repeated calls rebuild the rows instead of appending to them.
			// Categories not handled below leave ParamItems empty.
			ParamItems.Clear();

			switch (_level.B)
			{
				case CT.PivotTreeLevel.Category.World_AttributeValue:
				case CT.PivotTreeLevel.Category.World_ViewHierarchy:
					// With Kedge support, both world categories go through their own display
					// methods and skip the layer and tool lookups below.
					if (GeneralContext.SupportsKedgeOperations && _level.B == CT.PivotTreeLevel.Category.World_AttributeValue)
					{
						await InitKedgeScopeDisplay();
						break;
					}
					if (GeneralContext.SupportsKedgeOperations && _level.B == CT.PivotTreeLevel.Category.World_ViewHierarchy)
					{
						await InitKedgeFolderScopeDisplay();
						break;
					}

					if (_scope != null && _layer == null && _scope.ScopeLayerId > 0)
					{
						// The app's cached layers are tried first, and GetXObjTool runs only on a
						// cache miss.
						_layer = App.CurrentScopeContainer.CachedLayers.FirstOrDefault(x => x.id == _scope.ScopeLayerId);
						if (_layer == null)
						{
							var r_layer = await GeneralContext.Tools.Execute(
								new Telbevex.L4.Toolbox.Dad.Tools.Objects.GetXObjTool(),
								new Telbevex.L4.Toolbox.Dad.Tools.Objects.GetXObjInput(_scope.ScopeLayerId));
							_layer = r_layer.Success ? r_layer.Value : null;
						}
						if (_layer == null)
						{
							// Returns with ParamItems empty and ScopeText unchanged; the failure
							// shows only through _errorOnInit.
							_errorOnInit = true;
							return;
						}
						ScopeText = _layer?.D + " Layer - ";
					}
					// _layer can still be null here when ScopeLayerId is 0 or less; the rows
					// below then show no layer text.
					if (_scope.Params == null || _scope.Params.Count == 0)
					{
						ParamItems.Add(new ScopeParam_VM("", "(none)"));
					}
					else
					{
						var r_params = await GeneralContext.Tools.Execute(
							new Telbevex.L4.Toolbox.Dad.Tools.Objects.GetXObjsTool(),
							new Telbevex.L4.Toolbox.Dad.Tools.Objects.GetXObjsInput(_scope.Params));
						// A failed or null result becomes an empty list, so ParamItems ends up
						// with no rows rather than the "(none)" placeholder.
						var obj_params = r_params.Success ? (r_params.Value ?? new System.Collections.Generic.List<Telbevex.Base.External.XObj>()) : new System.Collections.Generic.List<Telbevex.Base.External.XObj>();
						foreach (var param in obj_params)
						{
							var categ = _level.B;
							switch (categ)
							{
								case CT.PivotTreeLevel.Category.World_AttributeValue:
									// Runs one hierarchy lookup per parameter, each awaited in
									// turn; a failed lookup gives the row a null view text.
									var r_hi = await GeneralContext.Tools.Execute(
										new Telbevex.L4.Toolbox.Dad.Tools.Objects.GetHierarchyTool(),
										new Telbevex.L4.Toolbox.Dad.Tools.Objects.GetHierarchyInput(param.id, null, false));
									var hi = r_hi.Success ? r_hi.Value : null;
									var hiStr = hi?.HierarchyString;
									ParamItems.Add(new ScopeParam_VM(_layer?.D, param.D, hiStr));
									break;
								case CT.PivotTreeLevel.Category.World_ViewHierarchy:
									ParamItems.Add(new ScopeParam_VM(_layer?.D, param.D));
									break;
							}
						}
					}
					break;
				case CT.PivotTreeLevel.Category.AE_AttributeValue:
					if (_scope.Params != null && _scope.Params.Count > 0)
					{
						var objs = await Tools.AE.GetObjsIncludingSystemDataSlowAsync(_scope.Params);
						if (objs != null && objs.Count > 0)
						{
							foreach (var obj in objs)
							{
								// A missing system data record gives an empty view text.
								string type = obj.GetSystemDataRec(3)?.vString() ?? "";
								var p = new ScopeParam_VM("", obj.D);
								p.ViewText = type;
								ParamItems.Add(p);
							}
						}
						else ParamItems.Add(new ScopeParam_VM("", "(none)"));
					}
					else ParamItems.Add(new ScopeParam_VM("", "(none)"));
					break;
			}
		}

		/// <summary>
		/// Builds rows from the Kedge attribute catalog. Without a catalog row for the scope's
		/// layer, the label falls back to "Layer" plus the id, so ScopeLayerId 7 gives "Type Layer
		/// 7 - ". Each parameter is matched by layer and attribute id, and shows "#" plus its id
		/// when no row matches.
		/// </summary>
		private async Task InitKedgeScopeDisplay()
		{
			var catalog = (await SelectKedgeAttributes.LoadCatalogAsync()).Item1;
			string typeLabel = catalog.FirstOrDefault(r => r.LayerId == _scope.ScopeLayerId)?.TypeLabel ?? $"Layer {_scope.ScopeLayerId}";
			ScopeText = "Type " + typeLabel + " - ";

			if (_scope.Params == null || _scope.Params.Count == 0)
			{
				ParamItems.Add(new ScopeParam_VM("", "(none)"));
				return;
			}
			foreach (var id in _scope.Params)
			{
				var row = catalog.FirstOrDefault(r => r.LayerId == _scope.ScopeLayerId && r.AttId == id);
				ParamItems.Add(new ScopeParam_VM("Type " + typeLabel + ": ", row?.Label ?? $"#{id}"));
			}
		}

		/// <summary>
		/// Loads every folder in one query and maps id to name; a later duplicate id overwrites an
		/// earlier one. If the query fails, or a parameter id is not among the folders, the row
		/// reads "Folder #" plus the id.
		/// </summary>
		private async Task InitKedgeFolderScopeDisplay()
		{
			if (_scope.Params == null || _scope.Params.Count == 0)
			{
				ParamItems.Add(new ScopeParam_VM("", "(none)"));
				return;
			}
			var names = new System.Collections.Generic.Dictionary<int, string>();
			var r_folders = await GeneralContext.Tools.Execute(
				new Telbevex.L4.Toolbox.AE.Tools.Primitives.QueryObjsTool(),
				new Telbevex.L4.Toolbox.AE.Tools.Primitives.QueryObjsInput(1, null, "d", false, null, Telbevex.L4.Toolbox.Core.ToolDbTarget.Kedge));
			if (r_folders.Success)
			{
				foreach (var folder in r_folders.Value)
					names[folder.id] = folder.D ?? $"Folder #{folder.id}";
			}
			foreach (var id in _scope.Params)
			{
				ParamItems.Add(new ScopeParam_VM("Folder", names.TryGetValue(id, out var name) ? name : $"Folder #{id}"));
			}
		}
	}
}
