namespace Telbevex.Base.Exporting;

/// <summary>
/// What a scopes export is run on.
/// </summary>
public enum ScopesPick {
   /// <summary>
   /// Nothing is the default value, meaning no target is picked.
   /// </summary>
   Nothing,
   Folder,
   Scopes
}

/// <summary>
/// What a scopes export produces.
/// </summary>
public enum ScopesMake {
   /// <summary>
   /// OnScreen is the default, meaning no file is produced.
   /// </summary>
   OnScreen,
   Excel,
   Pdf,
   ActivityPdfs
}

/// <summary>
/// The kind of output a scopes export's data query is built on.
/// </summary>
public enum ScopesFormatKind {
   /// <summary>
   /// None is the default, meaning no query format is chosen.
   /// </summary>
   None,
   Spreadsheet,
   Dashboard,
   Chart,
   GroupCounts
}

/// <summary>
/// The post-processing step of a scopes export.
/// </summary>
public enum ScopesPostProcess {
   /// <summary>
   /// None means no post-processing. The other members pair with the ScopesMake outputs.
   /// </summary>
   None,
   ExcelIndividual,
   ExcelCombined,
   PdfPerScope,
   PdfCombined,
   ActivityPdfs
}

/// <summary>
/// Whether a scopes export writes one file per scope or one file.
/// </summary>
public enum ScopesFiles {
   /// <summary>
   /// EachScope is the default, meaning one file per scope.
   /// </summary>
   EachScope,
   OneFile
}
