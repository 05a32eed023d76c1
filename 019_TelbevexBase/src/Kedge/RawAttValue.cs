using Telbevex.Base.Objects;

namespace Telbevex.Base.Kedge;

// One attribute value of a row.
public sealed record RawAttValue(int AttId, int RowId, int DataType, string Value);
