/*
 * Edits the teams that execute and sign off an activity ruleset, and the qualification types it
 * requires. InitAsync builds one Teams_VM per required action plus a RequiredQualifications_VM,
 * loads them and binds the control to itself. Buttons and keys change each view model's items, and
 * every edit raises EnableDisableShowHideTabs. UpdateRulesetAsync writes back: when a ruleset was
 * given to InitAsync it deletes the stored relations, then recreates them from items in order and
 * saves the additional-signoffs flag. Teams_VM treats items as the saved data and rebuilds its
 * display Rows on every collection change.
 */
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign
{
	public partial class Teams : UserControl
	{
		/// <summary>
		/// Set by InitAsync; when non-null, the save methods delete stored relations before writing
		/// new ones, so a save replaces rather than appends.
		/// </summary>
		private ActivityRuleset _ruleset_forEdit;

		public event EventHandler EnableDisableShowHideTabs;

		public Teams_VM vm_execTeam { get; private set; }
		public Teams_VM vm_signoffTeams { get; private set; }

		public RequiredQualifications_VM vm_requiredQualifications { get; private set; }

		public Teams()
		{
			InitializeComponent();


			// Buttons that open the team selection and the qualification selection.
			this.btnAddExecutionTeam.Click += async (_, _) => await AddTeamClickedAsync(vm_execTeam);
			// The lambdas read the view model properties at click time, so before InitAsync they
			// pass null and AddTeamClickedAsync returns at once.
			this.btnAddSignOffTeam.Click += async (_, _) => await AddTeamClickedAsync(vm_signoffTeams);
			this.btnChangeQualifications.Click += OnBtnQualificationAddRow_Click;
			// Clearing only empties the list; the stored relations go at the next
			// UpdateRulesetAsync, which deletes and rewrites them all.
			this.btnClearQualifications.Click += (_, _) => { vm_requiredQualifications?.items.Clear(); EnableDisableShowHideTabs?.Invoke(this, EventArgs.Empty); };

			// Delete removes the selected team; Alt+Up / Alt+Down reorder it.
			this.lvwExecutionTeam.PreviewKeyDown += OnTeamList_PreviewKeyDown;
			// Preview events run before the ListBox's own key handling, so marking them handled
			// stops Alt+Up/Down from also moving the selection.
			this.lvwSignOffTeams.PreviewKeyDown += OnTeamList_PreviewKeyDown;
		}

		/// <summary>
		/// Keyboard handling for the selected team row of either list.
		/// </summary>
		private void OnTeamList_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Keys are ignored unless a team row is selected.
			if (sender is not ListBox list || list.SelectedItem is not TypeTeamRow_VM vm) return;

			// While Alt is held, WPF reports Key.System and puts the real key in SystemKey; this
			// recovers Up and Down for the Alt combinations.
			Key key = e.Key == Key.System ? e.SystemKey : e.Key;
			bool alt = (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt;

			// Alt+Delete is left unhandled and passes on.
			if (key == Key.Delete && !alt)
			{
				// Delete removes the team.
				vm.RemoveCommand.Execute(null);
				e.Handled = true;
			}
			else if (alt && key == Key.Up && vm.CanMoveUp)
			{
				// At the first or last row the Can flags are false, so the key is not marked
				// handled and falls through to the list.
				vm.MoveUpCommand.Execute(null);
				e.Handled = true;
			}
			else if (alt && key == Key.Down && vm.CanMoveDown)
			{
				vm.MoveDownCommand.Execute(null);
				e.Handled = true;
			}
		}



		/// <summary>
		/// Opens team selection for one step, then adds the chosen teams or replaces the single
		/// team, depending on AllowsMany.
		/// </summary>
		async Task AddTeamClickedAsync(Teams_VM vm)
		{
			if (vm == null) return;

			try
			{
				// Several teams only where the step allows it; otherwise a single team replaces the current one.
				bool many = vm.AllowsMany;

				// In multi mode the ids already held are passed along; in single mode that
				// argument is null.
				List<Team> selected = await SelectTeams.SelectTeamAEs(
					vm.RequiredAction,
					false,
					many,
					null,
					many ? vm.items.Select(o => o.id).ToList() : null);

				// Cancelling or choosing nothing leaves items unchanged and raises no event.
				if (selected == null || selected.Count == 0) return;

				// AddTeams skips ids already present; ReplaceWith keeps only the first selected
				// team.
				if (many)
					vm.AddTeams(selected);
				else
					vm.ReplaceWith(selected[0]);

				// Raised here because AddTeams and ReplaceWith do not raise Teams_VM.Changed; only
				// Remove and Move do.
				EnableDisableShowHideTabs?.Invoke(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				// Caught here so a failure in an async click handler shows as a notification
				// rather than escaping.
				Display.Notify("Teams", ex.Message, Display2.Category.Error);
			}
		}

		/// <summary>
		/// One relation object is reused: idC and Seq are overwritten for each qualification.
		/// Skipped items use no number, so for A, an unresolved B, then C, A gets Seq 1 and C gets
		/// Seq 2.
		/// </summary>
		private async Task UpdateRequiredQualificationsAsync(ActivityRuleset rs)
		{
			Rel_ActivityRuleset_UserQualificationType relQual = new Rel_ActivityRuleset_UserQualificationType { idP = rs.id };
			if (this._ruleset_forEdit != null)
			{
				List<Rel>? listResp = await Tools.AE.GetRelMatchesAsync(relQual);
				foreach (Rel relAE in listResp)
				{
					await Tools.AE.DeleteRelAsync(GeneralContext.userAE.id, relAE.id);
				}
			}

			int iSeq = 1;
			foreach (var item in this.vm_requiredQualifications.items)
			{
				// Items loaded from the stored relations keep their own id; others are resolved or
				// created through GetOrCreateAEId, and a result of 0 or less skips the item.
				var qualificationAEId = this.vm_requiredQualifications.IsLoadedAECopy(item)
					? item.id
					: await vm_requiredQualifications.GetOrCreateAEId((UserQualificationType)item);
				if (qualificationAEId <= 0) continue;
				relQual.idC = qualificationAEId;
				relQual.Seq = iSeq;
				await Tools.AE.CreateOrUpdateRelAsync(relQual);
				iSeq++;
			}
		}

		async void OnBtnQualificationAddRow_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var listQual = App.CurrentScopeContainer.validQualifications;
				// With no configured qualification types, the window is not opened.
				if(listQual == null || listQual.Count==0)
				{
					Display.Notify("Qualifications", "No qualification types have been configured.", Display2.Category.Info);
					return;
				}

				var win = new SelectQualificationTypesWindow();
				win.Init(listQual);
				// A null dialog result counts as cancel.
				if (ModalDialog.Show(win).GetValueOrDefault())
				{
					if(win.SelectedQualificationTypes != null)
					{
						vm_requiredQualifications.AddIfNotAlready(win.SelectedQualificationTypes);

						EnableDisableShowHideTabs?.Invoke(this, EventArgs.Empty);
					}
				}
			}
			catch (Exception ex)
			{
				Display.Notify("Error", ex.Message, Display2.Category.Error);
			}
		}

		/// <summary>
		/// The view models are built before loading and DataContext is set last, so bindings first
		/// see fully loaded lists.
		/// </summary>
		public async Task InitAsync(ActivityRuleset ruleset_forEdit, bool justCreated)
		{
			this.vm_execTeam = new Teams_VM(ruleset_forEdit, Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion);
			this.vm_signoffTeams = new Teams_VM(ruleset_forEdit, Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking);
			this.vm_requiredQualifications = new RequiredQualifications_VM(ruleset_forEdit);

			// Changed fires only from Remove and Move, so hooking it before Init does not raise
			// the tab event while items load.
			vm_execTeam.Changed += (_, _) => EnableDisableShowHideTabs?.Invoke(this, EventArgs.Empty);
			vm_signoffTeams.Changed += (_, _) => EnableDisableShowHideTabs?.Invoke(this, EventArgs.Empty);

			this._ruleset_forEdit = ruleset_forEdit;
			await vm_execTeam.Init(justCreated);
			await vm_signoffTeams.Init(justCreated);
			await vm_requiredQualifications.Init();
			this.DataContext = this;
		}

		/// <summary>
		/// Null checks let this run before InitAsync; the IsAdhoc setter rebuilds rows only when
		/// the value differs.
		/// </summary>
		public void RefreshUI(bool isAdhoc)
		{
			if (vm_execTeam != null) vm_execTeam.IsAdhoc = isAdhoc;
			if (vm_signoffTeams != null) vm_signoffTeams.IsAdhoc = isAdhoc;
		}

		/// <summary>
		/// Execution relations are numbered from Seq 1 and sign-off relations from Seq 2, so two
		/// sign-off teams get 2 and 3. Qualifications are saved after both team steps.
		/// </summary>
		public async Task UpdateRulesetAsync(ActivityRuleset rs)
		{
			await UpdateTeamAsync(rs, Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion, vm_execTeam, 1);
			await UpdateTeamAsync(rs, Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking, vm_signoffTeams, 2);
			await UpdateRequiredQualificationsAsync(rs);

			// Additional signoffs is held in a system attribute.
			var bAtt = rs.SystemAtts[(int)ActivityRuleset.SysAttIdx.DataSignoffs].DataRec;

			// If the ruleset has no data record for the attribute, the flag is not saved.
			if (bAtt is not null)
			{
				await Tools.AE.UpdateBoolByRowIdAsync(bAtt.idD, vm_signoffTeams.AdditionalSignoffs);
			}
		}

		/// <summary>
		/// Matches on idP and rtB, so only this action's relations are deleted and the other step's
		/// stay. Each team is then created in list order with Seq counting up from the given start.
		/// A null result throws, which ends the save of the remaining teams.
		/// </summary>
		async Task UpdateTeamAsync(ActivityRuleset rs, Rel_ActivityRuleset_Teams.enRequiredActions b, Teams_VM vm, int Seq)
		{
			Rel_ActivityRuleset_Teams relTeams = new Rel_ActivityRuleset_Teams
			{ idP = rs.id, rtB = b };

			if (this._ruleset_forEdit != null)
			{
					List<Rel> listResp = await Tools.AE.GetRelMatchesAsync(relTeams);
					foreach (Rel relAE in listResp)
					{
						await Tools.AE.DeleteRelAsync(GeneralContext.userAE.id, relAE.id);
					}
			}

			foreach (var item in vm.items)
			{
				Team teamAE = (Team)item;
				int idRel = ((await Tools.AE.CreateRelAsync(rs.id, teamAE.id, relTeams.rtA, (int)b, 0, Seq))
					?? throw new InvalidOperationException($"Could not save team '{teamAE.D}' on this activity type.")).id;
				Seq++;
			}
		}
	}

	/// <summary>
	/// ViewModel for the teams of one step of an activity type: the execution teams
	/// (lvwExecutionTeam) or the sign-off teams (lvwSignOffTeams).
	///
	/// The teams themselves are held in <c>items</c> and are what gets saved; the rows in
	/// <see cref="Rows"/> are built from them for display.
	///
	/// Reorder with the up/down buttons; delete with the x button. Delete, and Alt+Up/Down,
	/// do the same from the keyboard.
	/// </summary>
	public class Teams_VM : Base_VM
	{
		/// <summary>
		/// Supplies the id used when loading and when opening the sign-off sync window.
		/// </summary>
		private ActivityRuleset _ruleset;
		private Rel_ActivityRuleset_Teams.enRequiredActions _requiredAction;
		private bool _AdditionalSignoffs;
		/// <summary>
		/// Kept so Clicked can pass the same value back into Init when it reloads.
		/// </summary>
		private bool _JustCreated;
		private bool _IsAdhoc;		// Whether the activity is ad hoc; changes the execution wording.

		public bool AdditionalSignoffs
		{
			get { return _AdditionalSignoffs; }
			set { _AdditionalSignoffs = value; RaisePropertyChanged(nameof(AdditionalSignoffs)); }
		}

		public bool JustCreated
		{
			get { return _JustCreated; }
			set { _JustCreated = value; RaisePropertyChanged(nameof(JustCreated)); }
		}

		/// <summary>
		/// The teams this step holds, in order.
		/// </summary>
		public ObservableCollection<Obj> items { get; private set; }

		/// <summary>One display row for each team, in order.</summary>
		public ObservableCollection<TypeTeamRow_VM> Rows { get; } = new ObservableCollection<TypeTeamRow_VM>();

		/// <summary>Raised when a team is removed or moved.</summary>
		public event EventHandler Changed;

		/// <summary>
		/// Hooking CollectionChanged here means every Add, Clear, Remove and Move on items rebuilds
		/// Rows.
		/// </summary>
		public Teams_VM(ActivityRuleset ruleset, Rel_ActivityRuleset_Teams.enRequiredActions requiredAction)
		{
			_ruleset = ruleset;
			_requiredAction = requiredAction;

			items = new ObservableCollection<Obj>();
			items.CollectionChanged += OnItemsChanged;
		}

		public Rel_ActivityRuleset_Teams.enRequiredActions RequiredAction => _requiredAction;
		public bool IsSignOff => _requiredAction == Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking;

		/// <summary>
		/// Whether the activity is ad hoc. The execution wording depends on it.
		/// </summary>
		public bool IsAdhoc
		{
			get => _IsAdhoc;
			set
			{
				// Rebuild only when the value actually changes.
				if (_IsAdhoc == value) return;
				_IsAdhoc = value;
				RebuildRows();
			}
		}

		/// <summary>Whether the step takes several teams. Sign-off always does; for execution it depends on whether the activity is ad hoc.</summary>
		public bool AllowsMany => IsSignOff || Telbevex.Base.Business.TypeTeamsText.AllowsManyExecutionTeams(IsAdhoc);

		public bool HasItems => items.Count > 0;

		public bool IsEmpty => !HasItems;

		public string Heading
		{
			get
			{
				if (IsSignOff)
					return "Sign-off teams";
				return Telbevex.Base.Business.TypeTeamsText.ExecutionHeading(IsAdhoc);
			}
		}

		public string Line
		{
			get
			{
				if (IsSignOff)
					return "They check the work in this order. The Project Controller gives final approval.";
				return Telbevex.Base.Business.TypeTeamsText.ExecutionLine(IsAdhoc);
			}
		}

		/// <summary>
		/// First part of the text shown when the step has no teams.
		/// </summary>
		public string EmptyLead
		{
			get
			{
				if (IsSignOff)
					return "No sign-off teams.";
				return Telbevex.Base.Business.TypeTeamsText.ExecutionEmptyLead(IsAdhoc);
			}
		}

		public string EmptyRest
		{
			get
			{
				if (IsSignOff)
					return "The execution team's leader approves, then the Project Controller gives final approval.";
				return Telbevex.Base.Business.TypeTeamsText.ExecutionEmptyRest(IsAdhoc);
			}
		}

		/// <summary>Caption of the button that adds teams to this step.</summary>
		public string AddLabel
		{
			get
			{
				if (IsSignOff)
					return "Add team…";
				// The item count is passed so the execution caption can vary with it; RebuildRows
				// raises AddLabel after each change.
				return Telbevex.Base.Business.TypeTeamsText.ExecutionAddLabel(IsAdhoc, items.Count);
			}
		}

		public string Optional => "optional";

		/// <summary>
		/// True only for the sign-off step once it holds at least one team.
		/// </summary>
		public bool ShowPerAttribute => IsSignOff && HasItems;

		/// <summary>
		/// Loads (or clears) the teams for this step.
		/// </summary>
		public async Task Init(bool justCreated)
		{
			// Set before the try, so it holds even when loading stops early.
			JustCreated = justCreated;

			try
			{
				Update_Busy_Status(true, "Updating...");

				// The list and flag are reset before the id check, so a null or unsaved ruleset
				// (id 0) ends with no teams and the flag false.
				items.Clear();
				AdditionalSignoffs = false;

				// Returning inside try still runs finally, which clears the busy status.
				if (_ruleset == null || _ruleset.id == 0) return;

				Rel_ActivityRuleset_Teams relTeam = new Rel_ActivityRuleset_Teams
				{
					idP = _ruleset.id,
					rtB = _requiredAction
				};

				var existingTeamsForRuleset = await Tools.AE.GetRelMatchesAsync(relTeam);
				if (existingTeamsForRuleset != null)
				{
					// Ordering by Seq restores the saved order; relations whose team is not in
					// allTeamAEs are dropped, and each Add rebuilds Rows.
					foreach (var match in existingTeamsForRuleset.OrderBy(r => r.Seq))
					{
						var teamAE = App.CurrentScopeContainer.allTeamAEs.FirstOrDefault(q => q.id == match.idC);
						if (teamAE != null) items.Add(teamAE);
					}
				}

				// Additional signoffs is held in a system attribute.
				if (_requiredAction == Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking)
				{
					// Only the sign-off view model reads the additional-signoffs attribute.
					var bDataRecAttAdditionalSignoffs = _ruleset.SystemAtts[(int)ActivityRuleset.SysAttIdx.DataSignoffs].DataRec;

					if (bDataRecAttAdditionalSignoffs is not null && bDataRecAttAdditionalSignoffs.vBoolean())
					{
						AdditionalSignoffs = true;
					}
				}
			}
			finally
			{
				Update_Busy_Status(false, "");
			}
		}

		/// <summary>Adds teams while preserving entry order; duplicates are ignored.</summary>
		public void AddTeams(IEnumerable<Obj> teams)
		{
			// Each added team is in items before the next check, so duplicates within the batch
			// are skipped too: adding A, B, A to a list holding B gives B, A.
			foreach (var t in teams)
			{
				if (t == null) continue;
				if (items.Any(o => o.id == t.id)) continue;
				items.Add(t);
			}
		}

		/// <summary>Replaces all items with a single team.</summary>
		public void ReplaceWith(Obj team)
		{
			if (team == null) return;
			// Returning early avoids a Clear and Add that would rebuild rows twice for no change.
			if (items.Count == 1 && items[0].id == team.id) return;		// Already the only team
			items.Clear();
			items.Add(team);
		}

		public void Remove(Obj team)
		{
			// Matches by id, not reference; when nothing matches, no event is raised.
			var match = items.FirstOrDefault(o => o.id == team.id);
			if (match == null) return;
			items.Remove(match);
			Changed?.Invoke(this, EventArgs.Empty);
		}

		public void Move(Obj team, int delta)
		{
			// delta is -1 for up and +1 for down. With 3 teams, moving index 0 by -1 gives -1 and
			// is ignored, as is moving index 2 by +1.
			var idx = items.ToList().FindIndex(o => o.id == team.id);
			var newIdx = idx + delta;
			if (idx < 0 || newIdx < 0 || newIdx >= items.Count) return;
			items.Move(idx, newIdx);
			Changed?.Invoke(this, EventArgs.Empty);
		}

		private void OnItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			RebuildRows();
		}

		/// <summary>
		/// Positions are 1-based, and each row also gets the total count. The derived text
		/// properties are re-raised because they depend on the count or on IsAdhoc.
		/// </summary>
		private void RebuildRows()
		{
			Rows.Clear();
			int position = 0;
			foreach (var item in items)
			{
				position++;

				string label = item.D ?? string.Empty;
				string removeTooltip = IsSignOff
					? TypeTeamsText.SignOffRemoveTooltip(label)
					: Telbevex.Base.Business.TypeTeamsText.ExecutionRemoveTooltip(IsAdhoc, label);
				Rows.Add(new TypeTeamRow_VM(item, position, IsSignOff, items.Count, removeTooltip, this));
			}
			RaisePropertyChanged(nameof(HasItems));
			RaisePropertyChanged(nameof(IsEmpty));
			RaisePropertyChanged(nameof(Heading));
			RaisePropertyChanged(nameof(Line));
			RaisePropertyChanged(nameof(EmptyLead));
			RaisePropertyChanged(nameof(EmptyRest));
			RaisePropertyChanged(nameof(AddLabel));
			RaisePropertyChanged(nameof(AllowsMany));
			RaisePropertyChanged(nameof(ShowPerAttribute));
			RaisePropertyChanged(nameof(IsAdhoc));
		}

		/// <summary>
		/// The command is created once, on first read, and can always run.
		/// </summary>
		public System.Windows.Input.ICommand ClickCommand => _clickCommand ?? (_clickCommand = new
		 CommandHandler(() => Clicked(), () => CanExecute));

		public bool CanExecute
		{
			get
			{
				return true;
			}
		}

		private System.Windows.Input.ICommand _clickCommand;
		/// <summary>
		/// Opens the sign-off sync window for this ruleset and reloads the teams only when it
		/// reports true. Init clears the busy status in its own finally, before this method's
		/// finally clears it again.
		/// </summary>
		public async void Clicked()
		{
			try
			{
				Update_Busy_Status(true, "Updating...");

				if (SyncSignoffTeamsWindow.ShowForRuleset(_ruleset.id))
					await Init(this.JustCreated);
			}
			catch (Exception ex)
			{
				Display.Notify("Sign-off teams", ex.Message, Display2.Category.Error);
			}
			finally
			{
				Update_Busy_Status(false, "");
			}
		}
	}
}
