namespace Telbevex.Base.Exporting;

/// <summary>
/// The per-PDF checklist for a PDF export of Activities — every optional document
/// section a PDF can carry.
/// </summary>
public sealed record ActivityPdfContent
{
    /// <summary>The activity's workflow status.</summary>
    /// <value>Defaults to <c>false</c>.</value>
    public bool Status { get; init; }

    /// <summary>The activity's entered field data.</summary>
    /// <value>Defaults to <c>false</c>.</value>
    public bool Data { get; init; }

    /// <summary>The activity's history.</summary>
    /// <value>Defaults to <c>false</c>.</value>
    public bool History { get; init; }

    /// <summary>A linked item's entered field data.</summary>
    /// <value>Defaults to <c>false</c>.</value>
    public bool LinkedData { get; init; }

    /// <summary>A linked item's item connections.</summary>
    /// <value>Defaults to <c>false</c>.</value>
    public bool LinkedConnections { get; init; }

    /// <summary>A linked item's source/target relationships.</summary>
    /// <value>Defaults to <c>false</c>.</value>
    public bool LinkedRelationships { get; init; }

    /// <summary>The PDFs attached to the activity.</summary>
    /// <value>Defaults to <c>false</c>.</value>
    public bool PdfAttachments { get; init; }

    /// <summary>The images attached to the activity.</summary>
    /// <value>Defaults to <c>false</c>.</value>
    public bool ImageAttachments { get; init; }

    /// <summary>The PDFs attached to the activity, embedded in the document.</summary>
    /// <value>Defaults to <c>false</c>.</value>
    public bool EmbeddedPdfAttachments { get; init; }

    /// <summary>A linked item's attached images.</summary>
    /// <value>Defaults to <c>false</c>.</value>
    public bool LinkedImages { get; init; }

    /// <summary>A linked item's attached PDFs.</summary>
    /// <value>Defaults to <c>false</c>.</value>
    public bool LinkedPdfs { get; init; }
}
