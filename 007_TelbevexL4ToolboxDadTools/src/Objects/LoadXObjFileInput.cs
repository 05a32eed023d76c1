namespace Telbevex.L4.Toolbox.Dad.Tools.Objects
{
    /// <summary>
    /// Input parameters for loading a single XObj file, optionally with binary data.
    /// </summary>
    public sealed record LoadXObjFileInput(int XObjId, bool IncludeBinaryData);
}
