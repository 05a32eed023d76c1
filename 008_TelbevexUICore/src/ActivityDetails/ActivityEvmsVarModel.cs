namespace Telbevex.UI.Core.ActivityDetails {
    /// <summary>UI-neutral snapshot of one variable of an EVM line.</summary>
    public sealed record ActivityEvmsVarModel(int AttId, string Name, double Value);
}
