namespace Telbevex.Base.Business.Xer;

/// <summary>A dependency's P6 relation type.</summary>
public enum XerRelationType {
   /// <summary>
   /// These members are numbered from 0, in the same order as EdgeKind.
   /// </summary>
   FS,
   SS,
   FF,
   SF,
}
