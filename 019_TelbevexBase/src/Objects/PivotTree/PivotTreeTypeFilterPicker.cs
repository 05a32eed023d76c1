using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Base.Objects.PivotTree;

/// <summary>
/// Multi-select type picker model for PivotTree output scoping.
/// One node per picked Type/Collection — folders are picked as units,
/// never expanded to member lists: saved reports store the picked
/// Slash_Path strings and expand them at run time, so a type added or
/// moved into a picked folder later still flows through without
/// re-picking.
///
/// Keep this model free of any SQL dependency.
/// </summary>
public sealed class PivotTreeTypeFilterPicker {
	/// <summary>
	/// One Collection/Type row from the TreeType table; a ParentId not
	/// in the tree (or the node's own id) marks a root, Seq is the
	/// stored display order.
	/// </summary>
	public sealed record Node(
		int Id,
		int ParentId,
		bool IsFolder,
		string Name,
		long Seq);

	/// <summary>
	/// Per-node checkbox state for the shell's picker tree. Implied
	/// means an ancestor is picked (checked, greyed, not stored);
	/// Partial means a descendant is picked.
	/// </summary>
	public enum States {
		None,
		Picked,
		Implied,
		Partial
	}

	private readonly Dictionary<int, Node> _byId;
	private readonly Dictionary<int, List<Node>> _children;
	private readonly List<int> _picks;

	/// <param name="nodes">Every tree row (may be empty).</param>
	/// <param name="picks">Stored Type_ids; order kept, duplicates and
	/// non-positive ids dropped.</param>
	public PivotTreeTypeFilterPicker(IEnumerable<Node> nodes, IEnumerable<int> picks) {
		_byId = new Dictionary<int, Node>();
		foreach (Node n in nodes ?? Enumerable.Empty<Node>()) {
			// A later row with the same Id replaces the earlier one, so the last duplicate wins.
			_byId[n.Id] = n;
		}
		// Self-parented rows are left out here so a node is never its own child; Roots uses the
		// same test, so these rows show up as roots instead.
		_children = _byId.Values
			.Where(n => _byId.ContainsKey(n.ParentId) && n.ParentId != n.Id)
			.GroupBy(n => n.ParentId)
			.ToDictionary(g => g.Key, g => Order(g).ToList());
		_picks = new List<int>();
		foreach (int p in picks ?? Enumerable.Empty<int>()) {
			// The first occurrence sets a pick's position, so the stored order is the order in
			// which ids were first seen.
			if (p > 0 && !_picks.Contains(p)) {
				_picks.Add(p);
			}
		}
	}

	public IReadOnlyList<Node> Roots => Order(_byId.Values
		.Where(n => !_byId.ContainsKey(n.ParentId) || n.ParentId == n.Id)).ToList();

	public IReadOnlyList<Node> ChildrenOf(int id) => _children.TryGetValue(id, out List<Node> kids) ? kids : Array.Empty<Node>();

	public Node Find(int id) => _byId.TryGetValue(id, out Node n) ? n : null;

	public IReadOnlyList<int> Picks => _picks;

	public States StateOf(int id) {
		if (_picks.Contains(id)) {
			return States.Picked;
		}
		// Implied is checked before Partial, so a node under a picked ancestor reports Implied
		// even if something below it is also picked.
		if (Ancestors(id).Any(a => _picks.Contains(a))) {
			return States.Implied;
		}
		if (_byId.TryGetValue(id, out Node n) && n.IsFolder
				&& Descendants(id).Any(d => _picks.Contains(d))) {
			return States.Partial;
		}
		return States.None;
	}

	/// <summary>
	/// Checkbox toggle: an implied node does nothing (uncheck the
	/// picked ancestor instead); checking one drops picks already
	/// under it — the folder stands for them cover-wise; unchecking
	/// just removes the pick.
	/// </summary>
	public void Toggle(int id) {
		// Both None and Partial fall to the default branch and become a pick.
		switch (StateOf(id)) {
		case States.Picked:
			_picks.Remove(id);
			break;
		case States.Implied:
			break;
		default:
			// For example, with picks [7, 9], where 7 is under folder 5, toggling 5 leaves [9, 5].
			// The folder now covers 7, so keeping 7 would only duplicate it.
			HashSet<int> under = new HashSet<int>(Descendants(id));
			_picks.RemoveAll(under.Contains);
			_picks.Add(id);
			break;
		}
	}

	/// <summary>
	/// Chip × : drop a stored pick exactly as written (removable even
	/// when the tree can't resolve it).
	/// </summary>
	public void Remove(int id) => _picks.Remove(id);

	public void Clear() => _picks.Clear();

	/// <summary>
	/// Ancestor ids from the immediate parent upward; cycle and
	/// dangling-parent safe.
	/// </summary>
	public IEnumerable<int> Ancestors(int id) {
		HashSet<int> seen = new HashSet<int>();
		int at = _byId.TryGetValue(id, out Node n) ? n.ParentId : 0;
		// seen.Add stops the walk at the first repeated id, so a parent cycle yields each of its
		// members once and then ends.
		while (_byId.TryGetValue(at, out Node p) && seen.Add(at)) {
			yield return at;
			at = p.ParentId;
		}
	}

	/// <summary>
	/// Every descendant id of the node (cycle-safe, no self).
	/// </summary>
	public IEnumerable<int> Descendants(int id) {
		Stack<int> stack = new Stack<int>(ChildrenOf(id).Select(c => c.Id));
		HashSet<int> seen = new HashSet<int>();
		while (stack.Count > 0) {
			int cur = stack.Pop();
			// A node reachable along more than one path, or through a cycle, is yielded only once.
			if (!seen.Add(cur)) {
				continue;
			}
			yield return cur;
			foreach (Node kid in ChildrenOf(cur)) {
				stack.Push(kid.Id);
			}
		}
	}

	/// <summary>
	/// Full Slash_Path of a pick — exactly what gets stored — or
	/// empty when the TreeType row is gone (pruned while a report
	/// still named it).
	/// </summary>
	public string PathOf(int id) {
		if (!_byId.TryGetValue(id, out Node n)) {
			return string.Empty;
		}
		// Ancestors runs upward, so Reverse puts the root first. For example, root "A", then "B",
		// then pick "C" gives "A \ B \ C".
		List<string> names = Ancestors(id).Reverse().Select(a => _byId[a].Name).ToList();
		names.Add(n.Name);
		return string.Join(" \\ ", names);
	}

	/// <summary>
	/// Types one pick resolves to: itself when a Type, otherwise the
	/// folder's distinct descendant Types. 0 for a missing row.
	/// </summary>
	public int TypeCountOf(int id) {
		if (!_byId.TryGetValue(id, out Node n)) {
			return 0;
		}
		// Only Types are counted. Nested folders add nothing themselves, but their Types are
		// counted because Descendants goes all the way down.
		return n.IsFolder ? Descendants(id).Count(d => !_byId[d].IsFolder) : 1;
	}

	/// <summary>
	/// Distinct Types the whole picked selection resolves to right
	/// now — the live tally under the picker.
	/// </summary>
	public int ResolvedTypeCount =>
		_picks.Where(_byId.ContainsKey)
			.SelectMany(p => _byId[p].IsFolder ? Descendants(p) : new[] { p })
			.Where(d => !_byId[d].IsFolder)
			.Distinct()
			.Count();

	/// <summary>
	/// All Types in the tree (for "expands to N of M types").
	/// </summary>
	public int TotalTypeCount => _byId.Values.Count(n => !n.IsFolder);

	/// <summary>
	/// Picks resolved to persisted shape — IsFolder/TypeCount mirror
	/// what the stored Slash_Path expands to; folders first, then by
	/// path. Picks for ids missing from the tree are dropped (nothing
	/// to show for them).
	/// </summary>
	public List<PivotTreeTypeFilter.Pick> ToPicks() =>
		_picks.Where(_byId.ContainsKey)
			.Select(p => new PivotTreeTypeFilter.Pick(
				p, _byId[p].Name, PathOf(p), _byId[p].IsFolder, TypeCountOf(p)))
			.OrderByDescending(p => p.IsFolder)
			.ThenBy(p => p.Path, StringComparer.CurrentCultureIgnoreCase)
			.ToList();

	/// <summary>
	/// Node ids to show for a filter string: matches plus their
	/// ancestors, plus folders' descendants (so a folder match reveals
	/// everything it contains). Blank filter = everything.
	/// </summary>
	public HashSet<int> VisibleFor(string text) {
		// Blank or whitespace-only text returns every id, including rows that sit under a cycle
		// and can't be reached from Roots.
		if (string.IsNullOrWhiteSpace(text)) {
			return new HashSet<int>(_byId.Keys);
		}
		string needle = text.Trim();
		HashSet<int> keep = new HashSet<int>();
		// The trimmed text is matched as a case-insensitive substring under the current culture.
		foreach (Node hit in _byId.Values.Where(n => n.Name.Contains(needle, StringComparison.CurrentCultureIgnoreCase))) {
			keep.Add(hit.Id);
			foreach (int a in Ancestors(hit.Id)) {
				keep.Add(a);
			}
			if (hit.IsFolder) {
				foreach (int d in Descendants(hit.Id)) {
					keep.Add(d);
				}
			}
		}
		return keep;
	}

	/// <summary>
	/// Seq orders first, and Name breaks ties, so two rows with equal Seq still sort the same way
	/// every time.
	/// </summary>
	private static IEnumerable<Node> Order(IEnumerable<Node> nodes) =>
		nodes.OrderBy(n => n.Seq)
			.ThenBy(n => n.Name, StringComparer.CurrentCultureIgnoreCase);
}
