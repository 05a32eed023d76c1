namespace Telbevex.Base.Business;

/// <summary>The kind of model feed route.</summary>
public enum ModelFeedRouteKind {

   /// <summary>Every model, or the report's single activity's models.</summary>
   Models,

   /// <summary>One activity's overlay.</summary>
   Overlay,

   /// <summary>One raw model file.</summary>
   ModelFile,

   /// <summary>One saved theme.</summary>
   Theme,

   /// <summary>The path is no route at all.</summary>
   NotFound
}
