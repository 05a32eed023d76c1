/*
 * Holds a status and an uploaded file name as two settable strings.
 */
namespace Telbevex.Desktop.ClientSpecificSpecials.JalnoVik
{
    public class PdfExport_Result
    {
        public string Status { get; set; }
        public string UploadedFileName { get; set; }
    }
}
