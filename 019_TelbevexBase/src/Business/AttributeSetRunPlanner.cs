namespace Telbevex.Base.Business;

/// <summary>
/// Plans the diff-apply of a saved attribute set when the client mutated its in-memory full
/// row list (member reorder / add / remove inside the set). It mirrors the client's mutations
/// so the rows can be re-sequenced and the change-set (deletes / inserts / Seq updates)
/// computed entirely server-side.
/// </summary>
public sealed class AttributeSetRunPlanner
{
    /// <summary>One row = a generic AttA_Link: its link key and its Seq.</summary>
    public sealed record Row(int RelId, int AttId, int Seq);

    private sealed class Item
    {
        public int RelId;   // 0 = not persisted yet (insert)
        public int AttId;
        public int Seq;
    }

    private readonly List<Item> _items;
    private readonly Dictionary<int, int> _originalSeq = new();   // { RelId, original Seq }
    private readonly List<int> _deleted = [];

    public AttributeSetRunPlanner(IEnumerable<Row> rows)
    {
        // Equal Seq values are ordered by RelId, so the starting order is deterministic.
        _items = rows.OrderBy(r => r.Seq).ThenBy(r => r.RelId)
                     .Select(r => new Item { RelId = r.RelId, AttId = r.AttId, Seq = r.Seq })
                     .ToList();
        // Rows with RelId 0 are not stored yet, so they have no original Seq to compare against.
        foreach (var it in _items)
            if (it.RelId > 0) _originalSeq[it.RelId] = it.Seq;
    }

    /// <summary>Planned final rows in display order (Seq re-numbered after every mutation).</summary>
    public IReadOnlyList<(int AttId, int Seq)> Current => _items.Select(i => (i.AttId, i.Seq)).ToList();

    /// <summary>RelIds to DELETE (removed from the set, and not re-inserted).</summary>
    public IReadOnlyList<int> Deletes => _deleted;

    /// <summary>Brand-new rows to INSERT.</summary>
    public IReadOnlyList<Insert> Inserts =>
        _items.Where(i => i.RelId == 0).Select(i => new Insert(i.AttId, i.Seq)).ToList();

    /// <summary>Existing rows whose Seq changed → UPDATE.</summary>
    public IReadOnlyList<SeqChange> SeqChanges =>
        _items.Where(i => i.RelId > 0 && _originalSeq.TryGetValue(i.RelId, out var o) && o != i.Seq)
               .Select(i => new SeqChange(i.RelId, i.Seq)).ToList();

    /// <summary>
    /// Given the positions (0-based) of the run's members, how many of them lie BEFORE a
    /// request position <paramref name="position"/> — the offset the request position has to be
    /// shifted by.
    /// </summary>
    public static int RunOffset(IReadOnlyList<int> runMemberIndexes, int position)
        => runMemberIndexes.Count(i => i < position);

    /// <summary>
    /// Locates the member-run whose header (group) attaches is AttId = <paramref name="headerId"/>,
    /// expecting the consecutive — possibly reordered — rows AttId ∈ <paramref name="memberIds"/>.
    /// Returns the header index and the member indexes found right after it, in the actual
    /// current order.
    /// </summary>
    private (int HeaderIndex, List<(int Index, int Rank)> Members)? FindRun(
        int headerId, IReadOnlyList<int> memberIds)
    {
        // Only the first row with headerId is used as the header.
        var headerIndex = _items.FindIndex(i => i.AttId == headerId);
        if (headerIndex < 0) return null;

        // rank: 0-based position of a member within the REQUEST's order
        var rank = new Dictionary<int, int>();
        // Ids of 0 or below are skipped. For a duplicate id, its first position is the rank.
        for (var i = 0; i < memberIds.Count; i++)
            if (memberIds[i] > 0 && !rank.ContainsKey(memberIds[i])) rank[memberIds[i]] = i;

        var members = new List<(int Index, int Rank)>();
        var idx = headerIndex + 1;
        // The run ends at the first row after the header whose AttId is not among memberIds. A gap
        // cuts the run short.
        while (idx < _items.Count && rank.TryGetValue(_items[idx].AttId, out var r))
        {
            members.Add((idx, r));
            idx++;
        }
        return (headerIndex, members);
    }

    /// <summary>
    /// Inserts <paramref name="newId"/> into the run of (<paramref name="headerId"/>,
    /// <paramref name="memberIds"/>) at position <paramref name="position"/> (0-based within the
    /// member run, as the UI passes it). The offset within the run is the count of run members
    /// whose request rank precedes the position (<see cref="RunOffset"/>).
    /// </summary>
    public bool InsertIntoRun(int headerId, IReadOnlyList<int> memberIds, int newId, int position)
    {
        // An AttId of 0 is rejected and nothing changes.
        if (newId == 0) return false;

        // Re-insert of an existing member = reorder (one remove+add plus the renumber).
        Item? existing = null;
        var ei = _items.FindIndex(i => i.AttId == newId);
        if (ei >= 0)
        {
            existing = _items[ei];
            // The row is detached without being recorded as a delete. It keeps its RelId, so a
            // reorder surfaces as Seq updates rather than a delete plus an insert.
            RemoveAt(ei, delete: false);
        }

        var run = FindRun(headerId, memberIds);
        if (run is null)
        {
            if (existing is not null)
                InsertAt(Math.Min(ei, _items.Count), existing);
            return false;
        }

        var (headerIndex, _) = run.Value;
        // Shift by the run members ranked before the request position.
        var pos = headerIndex + 1 + RunOffset(run.Value.Members.Select(m => m.Rank).ToList(), position);

        // A row that was not already in the set gets RelId 0, so Inserts reports it.
        var item = existing ?? new Item { RelId = 0, AttId = newId };
        InsertAt(pos, item);
        return true;
    }

    /// <summary>
    /// Removes the rows with the given attaches from the set and renumbers the rest.
    /// </summary>
    /// <returns>how many rows were actually removed</returns>
    public int RemoveRows(IReadOnlyCollection<int> attIds)
    {
        var removed = 0;
        // The loop walks backwards so that each RemoveAt leaves the indexes still to be visited
        // valid.
        for (var i = _items.Count - 1; i >= 0; i--)
            if (attIds.Contains(_items[i].AttId))
            {
                RemoveAt(i);                 // deletes the persisted relation (RelId > 0)
                removed++;
            }

        return removed;
    }

    /// <summary>
    /// Re-sequences a run's member rows per the request order (<paramref name="newOrder"/> lists
    /// the members' request ranks). Unlike <see cref="InsertIntoRun"/> no add/remove is needed —
    /// only the positions inside the contiguous member run change. Members the request doesn't
    /// mention keep their relative order and are appended after the mentioned ones. Returns false
    /// if the run isn't found.
    /// </summary>
    public bool ReorderRun(int headerId, IReadOnlyList<int> memberIds, IReadOnlyList<int> newOrder)
    {
        var run = FindRun(headerId, memberIds);
        if (run is null) return false;

        var members = run.Value.Members;
        if (members.Count < 2) return true;

        var rank = new Dictionary<int, int>();
        // When newOrder repeats a rank, TryAdd keeps its first position.
        for (var i = 0; i < newOrder.Count; i++) rank.TryAdd(newOrder[i], i);

        var idxs  = members.Select(m => m.Index).ToList();      // original positions in the set
        var seqs  = idxs.Select(i => _items[i].Seq).ToList();   // the run’s existing Seq
        // Ranks missing from newOrder sort last with int.MaxValue. OrderBy is stable, so those
        // members keep their relative order.
        var newItems = members.OrderBy(m => rank.TryGetValue(m.Rank, out var r) ? r : int.MaxValue)
                              .Select(m => _items[m.Index])
                              .ToList();

        // The run's existing Seq values are reused slot by slot. Rows outside the run never
        // change, and only the moved members differ from their original Seq.
        for (var k = 0; k < idxs.Count; k++)
        {
            newItems[k].Seq = seqs[k];
            _items[idxs[k]] = newItems[k];
        }
        return true;
    }

    /// <summary>
    /// Seq follows the position: the new row takes the Seq of the row it displaces, and that row
    /// and every row after it move up by one. For example, Seqs 1,2,3 with an insert at index 1
    /// give the new row 2 and the old rows 1,3,4. An append takes the last Seq + 1, and an empty
    /// list starts at 1.
    /// </summary>
    private void InsertAt(int index, Item item)
    {
        // Seq follows the position (existing rows keep theirs, shifting past them).
        var seq = index < _items.Count ? _items[index].Seq : (_items.Count > 0 ? _items[^1].Seq + 1 : 1);
        for (var i = index; i < _items.Count; i++) _items[i].Seq++;
        item.Seq = seq;
        _items.Insert(index, item);
    }

    private void RemoveAt(int index, bool delete = true)
    {
        var it = _items[index];
        _items.RemoveAt(index);
        for (var i = index; i < _items.Count; i++) _items[i].Seq--;
        // Only persisted rows (RelId > 0) need a DELETE. Unsaved rows simply disappear.
        if (delete && it.RelId > 0) _deleted.Add(it.RelId);
    }

    public sealed record Insert(int AttId, int Seq);
    public sealed record SeqChange(int RelId, int Seq);
}
