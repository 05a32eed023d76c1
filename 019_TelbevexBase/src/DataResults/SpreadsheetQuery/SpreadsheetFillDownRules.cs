using Telbevex.Base.DataResults;

namespace Telbevex.Base.DataResults.SpreadsheetQuery;

/// <summary>What filling the ticked cells in one column down means.</summary>
public static class SpreadsheetFillDownRules
{
    /// <summary>One cell-to-cell copy.</summary>
    /// <param name="SourceRow">The row holding the value copied.</param>
    /// <param name="TargetRow">The row it goes into.</param>
    /// <param name="Column">The column both cells are in.</param>
    public readonly record struct Copy(int SourceRow, int TargetRow, int Column);

    /// <summary>All the copies answering every column - one per ticked row but the first, each
    /// column copying down from the first ticked row, whose own value is kept. A cell is copied only
    /// where both the source and the target field may be written.</summary>
    /// <param name="ticked">One flag per row.</param>
    /// <param name="columnCount">The number of columns.</param>
    /// <param name="editable">Whether a field may be written, given its row and column.</param>
    public static List<Copy> AllColumns(IReadOnlyList<bool> ticked, int columnCount, Func<int, int, bool> editable)
    {
        List<Copy> copies = new();
        // The first ticked row is the source for every later ticked row; -1 means no ticked row
        // has been seen yet.
        int source = -1;
        for (int r = 0; r < ticked.Count; r++)
            if (ticked[r])
            {
                // The source row keeps its own value and gets no copy of itself.
                if (source < 0)
                    source = r;
                else
                    for (int c = 0; c < columnCount; c++)
                        if (editable(source, c) && editable(r, c))
                            copies.Add(new Copy(source, r, c));
            }
        // Fewer than two ticked rows give an empty list.
        return copies;
    }
}
