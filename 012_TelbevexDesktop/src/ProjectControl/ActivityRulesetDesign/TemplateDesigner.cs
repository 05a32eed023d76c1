/*
 * Lays out a template's sections as TemplateSection children of an ordered panel, builds them from
 * the edit view model in InitAsync, and keeps palette counts, set copy numbers and section buttons
 * in step after each add, remove or move. InitAsync must run first, because it sets vm_template,
 * which SaveAsync, AssessLossAsync and UpdateAllAttributes read. Saving first resolves pending set
 * placements, then flattens the sections in display order into the template's attribute list, and
 * only then lets the view model write it. Every section change is also raised as the tab event.
 */
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.GeneralControls.ActivityTemplates;
using Telbevex.Desktop.ProjectControl.Attributes;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.ResequenceItems;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign
{
	public partial class TemplateDesigner : UserControl
	{
		public event EventHandler? EnableDisableShowHideTabs;
		public ActivityTemplateEdit_VM? vm_template { get; private set; }

		/// <summary>
		/// False before InitAsync has set a view model; true only when the view model exists and
		/// its design failed to load.
		/// </summary>
		public bool DesignNotLoaded => vm_template != null && !vm_template.DesignLoaded;

		public void RaiseSectionsChanged()
		{
			UpdatePaletteOnThisForm();
			EnableDisableShowHideTabs?.Invoke(this, EventArgs.Empty);
		}

		/*
		 * Palette badges: tally each set and attribute appearance across
		 * every section, and push those counts down to the list so the rows
		 * can draw them.
		 */
		public void UpdatePaletteOnThisForm()
		{
			// sets counts placements per positive set id, while once holds each loose attribute id
			// a single time, however often it appears.
			var sets = new Dictionary<int, int>();
			var once = new HashSet<int>();
			foreach (var section in spSections.Children.OfType<TemplateSection>())
			{
				foreach (var i in section._vm.Children)
				{
					if (i is SetPlacement_VM p)
					{
						if (p.SetId > 0)
							sets[p.SetId] = sets.GetValueOrDefault(p.SetId) + 1;
					}
					else if (i.da?.id > 0)
						once.Add(i.da.id);
				}
			}
			// When attribs or its view model is null, the badge marking is skipped but the
			// numbering below still runs.
			attribs?._vm?.MarkOnThisForm(sets, once);

			/*
			 * Number each placement of a set in section order, and tell it
			 * how many copies of its set the form holds.
			 */
			var ordinal = new Dictionary<int, int>();
			foreach (var section in SectionsInOrder())
			{
				foreach (var p in section._vm.Placements)
				{
					// Example: sections holding set 7, then set 7 and set 9, give ordinals 1, 2, 1
					// and CopiesOnType 2, 2, 1; a set id missing from sets, such as a pending
					// negative one, defaults to 1 copy.
					int n = ordinal.GetValueOrDefault(p.SetId) + 1;
					ordinal[p.SetId] = n;
					p.CopyOrdinal = n;
					p.CopiesOnType = sets.GetValueOrDefault(p.SetId, 1);
				}
			}
		}

		public TemplateDesigner()
		{
			InitializeComponent();

			btnAddNewSection.Click += OnBtnAddNewSection_Click;
			btnAddNewSection.MouseEnter += OnBtnAddNewSection_MouseEnter;
			btnAddNewSection.MouseLeave += OnBtnAddNewSection_MouseLeave;
			// A reorder inside the panel refreshes buttons and counts the same way MoveSection
			// does.
			spSections.OrderChanged += (s, e) => OnSectionsReordered();
		}

		private List<TemplateSection> SectionsInOrder()
		{
			var list = spSections.Children.OfType<TemplateSection>().ToList();
			// When any section reports a negative order, the children are returned in their own
			// order, unsorted.
			if (list.Any(s => ArrangePanel.GetOrder(s) < 0)) return list;
			return list.OrderBy(ArrangePanel.GetOrder).ToList();
		}

		private void OnSectionsReordered()
		{
			UpdateButtonVisibilities();
			RaiseSectionsChanged();
		}

		public async Task InitAsync(ActivityTemplate template)
		{
			// A null template leaves any earlier view model and sections in place.
			if (template == null) return;

			vm_template = new ActivityTemplateEdit_VM(template);
			DataContext = vm_template;

			await vm_template.Init();

			// Cleared only after Init has finished, so calling InitAsync again does not stack
			// sections.
			spSections.Children.Clear();

			bool designLoaded = vm_template.DesignLoaded;

			bdrNotLoaded.Visibility = designLoaded ? Visibility.Collapsed : Visibility.Visible;
			txtNotLoaded.Text = designLoaded ? "" : "The design could not be loaded. Close and try again.";
			grpAddNewSection.Visibility = designLoaded ? Visibility.Visible : Visibility.Collapsed;
			btnAddNewSection.Visibility = designLoaded ? Visibility.Visible : Visibility.Collapsed;

			if (!designLoaded)
			{
				// The palette is still set up when the design fails to load, but no sections,
				// counts or DAD marks are made.
				await attribs.InitAsync(isAttributeList: false);
				return;
			}

			foreach (var s in vm_template.vm_atts.Sections)
			{
				var ts = new TemplateSection();
				ts.Init(this, s.GetDataAtts(), s.Header, true, vm_template.template.id, s.HeaderAtt, vm_template.SetDefs);
				ts.RemoveThisSection += OnTemplateSection_RemoveThisSection;
				spSections.Children.Add(ts);
			}

			await attribs.InitAsync(isAttributeList: false);

			// Counts need both the sections and the palette to exist, so this runs after both are
			// built.
			UpdatePaletteOnThisForm();
			await MarkDadLinkedAsync();
			UpdateButtonVisibilities();
		}

		/*
		 * Flag the template's DAD-linked included attributes, so the designer
		 * can see which rows are DAD controlled. One set query, over every
		 * attribute on the template - placed, inside sets, or loose.
		 */
		private async Task MarkDadLinkedAsync()
		{
			// Any exception from the lookup is swallowed, and rows keep whatever marks they had.
			try
			{
				// Placements are expanded into their member rows, so attributes inside sets are
				// looked up too.
				var rows = spSections.Children.OfType<TemplateSection>()
					.Where(ts => ts._vm != null)
					.SelectMany(ts => ts._vm.Children)
					.SelectMany(i => i is SetPlacement_VM sp ? (IEnumerable<AttributeListItem_VM>)sp.Members : new[] { i })
					.Where(i => i.da != null && i.da.id > 0)
					.ToList();
				if (rows.Count == 0) return;

				var ids = rows.Select(i => i.da.id).Distinct().ToList();
				var matches = await Tools.AE.GetRelChildMatchesAsync((int)RelTypes.Attribute_WorldAttribute, ids);
				var dadNames = DadLinkedAttributeRules.ToolTips(matches);
				// Rows with no match get null, which clears any earlier link.
				foreach (var i in rows)
					i.SetDadLink(dadNames.TryGetValue(i.da.id, out var dad) ? dad : null);
			}
			catch (Exception)
			{
			}
		}

		public async Task<IReadOnlyDictionary<int, CapturedLoss>> AssessLossAsync()
		{
			if (vm_template == null) return new Dictionary<int, CapturedLoss>();

			// TemplateAtts is rebuilt first, so the assessment sees the current layout.
			UpdateAllAttributes();
			return await vm_template.AssessLossAsync();
		}

		public async Task SaveAsync()
		{
			if (vm_template == null) return;
			await ResolvePendingPlacementsAsync();
			UpdateAllAttributes();
			await vm_template.UpdateTemplate();
		}

		/*
		 * A placement not yet saved may still hold a negative set id. Make
		 * the set, and hand every pending placement its ids, before the
		 * template is walked.
		 */
		public async Task ResolvePendingPlacementsAsync()
		{
			// Section order matters here: the first pending placement naming a new set is the one
			// that creates it.
			var pending = SectionsInOrder()
				.SelectMany(s => s._vm.Placements)
				.Where(p => p.IsPending)
				.ToList();
			if (pending.Count == 0) return;

			/*
			 * One set per negative id, made once and reused by every later
			 * placement that names it. A placement past the first slot gets
			 * its own shadow attributes.
			 */
			var made = new Dictionary<int, AttributeSetDef>();
			foreach (var p in pending)
			{
				int setId = p.SetId;
				string setName = p.SetName;
				var masters = p.Masters;
				if (setId < 0)
				{
					if (!made.TryGetValue(setId, out var def))
					{
						// A throw here propagates out of SaveAsync before UpdateTemplate runs.
						var newSet = p.PendingNewSet ?? throw new InvalidOperationException("'" + p.Label + "' has no set to make.");
						def = await AttributeSets.CreateCheckSetAsync(GeneralContext.projAE.id, newSet.Name, newSet.Kind, newSet.Choices);
						made[setId] = def;
					}
					// Placements with a positive set id skip this block and keep their own id,
					// name and masters.
					setId = def.Id;
					setName = def.Name;
					masters = def.Members;
				}
				// Example: set -3 placed in slots 1 and 2 is created once; slot 1 takes the master
				// members, and slot 2 gets shadows made for slot 2.
				var members = p.Slot <= 1
					? masters.ToList()
					: await AttributeSets.ShadowsAsync(masters, p.Slot);
				p.Resolve(setId, setName, masters, members);
			}

			/*
			 * Remember what was made, by id, so the template's set
			 * definitions hold the new sets.
			 */
			if (made.Count > 0)
				foreach (var def in made.Values)
					vm_template.SetDefs[def.Id] = def;
		}

		public string GetDescription()
		{
			// Returns "(empty)" when there is no view model, template or attribute list, or the
			// list is empty.
			if (vm_template?.template?.TemplateAtts == null || vm_template.template.TemplateAtts.Count == 0)
				return "(empty)";
			int count = 0;
			foreach (var att in vm_template.template.TemplateAtts)
				if (att.id > 0 && att.C != DataAtt.DataTypes.SectionHeader) count++;
			return $"({count} attributes)";
		}

		public bool HasDuplicateSectionNames()
		{
			var names = GetSectionNames();
			// Comparison ignores case, and null headers count as "", so two unnamed sections count
			// as duplicates.
			return names.Count != names.Distinct(StringComparer.OrdinalIgnoreCase).Count();
		}

		/// <summary>
		/// True when the proposed header name doesn't match any section other
		/// than the one being edited.
		/// </summary>
		public bool IsSectionNameAvailable(string proposedName, TemplateSection? excludeSection)
		{
			foreach (TemplateSection ts in spSections.Children)
			{
				// A null excludeSection matches no child, so every section is checked.
				if (ReferenceEquals(ts, excludeSection)) continue;
				if (string.Equals(ts._vm.Header, proposedName, StringComparison.OrdinalIgnoreCase))
					return false;
			}
			return true;
		}

		private List<string?> GetSectionNames()
		{
			var names = new List<string?>();
			foreach (TemplateSection ts in spSections.Children)
			{
				// Null headers become "".
				names.Add(ts._vm.Header ?? "");
			}
			return names;
		}

		/// <summary>
		/// Returns the first name in the form "New Section", "New Section 2",
		/// "New Section 3", ... that doesn't match any existing section's header.
		/// </summary>
		private string GenerateUniqueSectionName()
		{
			var existing = GetSectionNames();
			const string baseName = "New Section";
			if (!existing.Any(n => string.Equals(n, baseName, StringComparison.OrdinalIgnoreCase)))
				return baseName;

			// Example: with "New Section" and "new section 2" present, the loop stops at 3 and
			// returns "New Section 3".
			int suffix = 2;
			while (existing.Any(n => string.Equals(n, $"{baseName} {suffix}", StringComparison.OrdinalIgnoreCase)))
				suffix++;
			return $"{baseName} {suffix}";
		}

		private void OnBtnAddNewSection_Click(object sender, RoutedEventArgs e)
		{
			var ts = new TemplateSection();
			// A new section starts with no attributes and template id 0.
			ts.Init(this, new List<DataAtt>(), GenerateUniqueSectionName(), isTemplateEdit: true, template_id: 0);
			ts.RemoveThisSection += OnTemplateSection_RemoveThisSection;
			spSections.Children.Add(ts);
			UpdateButtonVisibilities();
			RaiseSectionsChanged();
		}

		private void OnBtnAddNewSection_MouseLeave(object sender, MouseEventArgs e)
		{
			// The add group is dimmed at rest and shown at full opacity while hovered.
			grpAddNewSection.Opacity = .5;
		}

		private void OnBtnAddNewSection_MouseEnter(object sender, MouseEventArgs e)
		{
			grpAddNewSection.Opacity = 1;
		}

		private void OnTemplateSection_RemoveThisSection(object? sender, EventArgs e)
		{
			var ts = (TemplateSection)sender!;
			ts.RemoveThisSection -= OnTemplateSection_RemoveThisSection;

			// The focus target is picked before removal, while the order still holds this section:
			// the next section, else the previous one, else none.
			var order = SectionsInOrder();
			int index = order.IndexOf(ts);
			var focusTarget = index < 0 ? null
				: (index + 1 < order.Count ? order[index + 1]
				: (index > 0 ? order[index - 1] : null));

			// The loop runs over a snapshot, so it stays valid if RemoveAttribute changes
			// Children.
			var children = new List<AttributeListItem_VM>();
			foreach (var child in ts._vm.Children) children.Add(child);
			foreach (var child in children)
				ts._vm.RemoveAttribute(this, child.da, child.UniqueRandomId);

			spSections.Children.Remove(ts);
			UpdateButtonVisibilities();
			RaiseSectionsChanged();
			focusTarget?.FocusHeader();
		}

		public void MoveSectionDown(TemplateSection? ts) => MoveSection(ts, direction: 1);

		public void MoveSectionUp(TemplateSection? ts) => MoveSection(ts, direction: -1);

		private void MoveSection(TemplateSection? ts, int direction)
		{
			if (ts == null) return;
			var order = SectionsInOrder();
			// Orders are renumbered 0 to n-1 first, so the swap works even when they were unset.
			// Example: moving the second of three down gives from 1, to 2, and orders 0, 2, 1.
			for (int n = 0; n < order.Count; n++) ArrangePanel.SetOrder(order[n], n);
			int from = order.IndexOf(ts);
			int to = from + direction;
			// Moving the first section up or the last one down only renumbers and returns.
			if (from < 0 || to < 0 || to >= order.Count) return;
			var other = order[to];
			ArrangePanel.SetOrder(ts, to);
			ArrangePanel.SetOrder(other, from);
			// Forces the panel to lay out again with the swapped orders.
			spSections.InvalidateMeasure();
			UpdateButtonVisibilities();
			RaiseSectionsChanged();
		}

		public List<int> UpdateAllAttributes()
		{
			// Needs vm_template to be set; the list is rebuilt from scratch in section order on
			// every call.
			vm_template.template.TemplateAtts.Clear();
			foreach (var child in SectionsInOrder())
				vm_template.template.TemplateAtts.AddRange(child.GetFinalSortedAtts());

			var dataAtNos = new List<int>();
			// Returns the positive ids in template order, keeping duplicates.
			foreach (var att in vm_template.template.TemplateAtts)
				if (att != null && att.id > 0)
					dataAtNos.Add(att.id);
			return dataAtNos;
		}

		private void UpdateButtonVisibilities()
		{
			var order = SectionsInOrder();
			bool isFirst = true;
			int index = 0;
			foreach (var child in order)
			{
				index++;
				// The arguments are first, only and last. Example, three sections: (true, false,
				// false), (false, false, false), (false, false, true).
				child.UpdateButtonVisibilities(isFirst, order.Count == 1, index == order.Count);
				isFirst = false;
			}
		}
	}
}
