namespace Telbevex.Desktop.Dashboard.NetworkMap
{
    /// <summary>Private DataObject format names for the network map's own drag-and-drop.</summary>
    public static class NetworkMapDrag
    {
        /// <summary>Format for dragging pivot selectors.</summary>
        public const string PivotSelectorsFormat = "Telbevex.NetworkMap.PivotSelectors";
        /// <summary>Format for dragging a single pivot scope.</summary>
        public const string PivotScopeFormat = "Telbevex.NetworkMap.PivotScope";
        /// <summary>Format for dragging a list of pivot scopes.</summary>
        public const string PivotScopeListFormat = "Telbevex.NetworkMap.PivotScopeList";
    }

    /// <summary>What a map node stands for.</summary>
    public enum MapNodeKind { SavedRoot, Folder, Map, MyMapsRoot, Placeholder }

    /// <summary>One sample tree the mock dataset can render.</summary>
    public enum SampleScenario { CableTypeSequence, MixedEpc }

    /// <summary>The grain a map node represents: an activity or a set.</summary>
    public enum NodeGrain { Activity, Set }
}
