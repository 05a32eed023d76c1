namespace Telbevex.L4.Toolbox.Dad.Tools.Writes;

/// <summary>The bytes of a file to insert.</summary>
public sealed record InsertFileInput(byte[] Bytes);
