namespace Telbevex.L4.Toolbox.Core;

/// <summary>
/// One column-name + new-value tuple for revise / single-row update commands. Pass a read-only
/// list to tools that follow the List&lt;FieldUpdate&gt; pattern.
/// </summary>
public sealed record FieldUpdate(string Column, object Value);
