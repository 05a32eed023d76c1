/*
 * Uploads a file to the TeamBinder API in base64-encoded chunks and returns every raw response.
 * Both Go overloads turn their input into a byte array and a filename, then hand them to
 * GenericGo, which posts the chunks one after another. The first chunk is flagged as a new file
 * and the last as the final part. After the first response, the filename sent with later chunks is
 * the name the server reported back.
 */
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.ClientSpecificSpecials.JalnoVik;
using Telbevex.WpfInterop;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Telbevex.Desktop.ClientSpecificSpecials.JalnoVik
{

    internal static class ExportFileToTeamBinder
    {
        public static async Task<List<string>> Go(FileAddition fa, string LotDescription)

        {
            return await GenericGo(fa.BinaryData, LotDescription, fa.Filename);

        }

        public static async Task<List<string>> Go(BlobFile bf, string LotDescription)
        {
            // The limit is 50 * 1000 * 1000 bytes, so a 50,000,001-byte blob is rejected before
            // anything is loaded or copied.
            if (bf.GetBlobSize() > 50 * 1000 * 1000)
                throw new ArgumentOutOfRangeException("Unable to export to TeamBinder API, maximum file size is 50MB.");

            string filepath = await FileOperations.LoadFileContents_AE_TryCache(bf, false);
            string tempFilePath = App.MyDocumentsTemp();
            // The blob id is inserted before the extension, e.g. report.pdf with id 42 becomes
            // report_42.pdf, so blobs that share an original name but have different ids get
            // separate temp files.
            string newFileName = bf.GetOriginalName().Replace(bf.GetFileExtension(), "") + "_" + bf.id + bf.GetFileExtension();
            string fullNewTempPath = tempFilePath + "\\" + newFileName;
            // Overwrite is true, so exporting the same blob again replaces its earlier temp copy
            // instead of throwing.
            File.Copy(filepath, fullNewTempPath, true);
            return await GenericGo(File.ReadAllBytes(fullNewTempPath), LotDescription, newFileName);
        }


        private static async Task<List<string>> GenericGo(byte[] bytes, string LotDescription, string simpleFilename)
        {
            var chunks = Telbevex.Base.Helpers.SplitList(bytes.ToList(), 2500000).ToList();
            List<string> responses = new List<string>();
            
            for (int i = 0; i < chunks.Count; i++)
            {
                // A file that yields one chunk sends it with isNewFile and isLastPart both true,
                // since i is 0 and also equals Count - 1.
                string json = new PdfExport_Model()
                {
                    LotId = LotDescription,
                    Filename = simpleFilename,
                    Base64Content = Convert.ToBase64String(chunks[i].ToArray()),
                    isNewFile = (i == 0),
                    isLastPart = (i == (chunks.Count - 1))
                }.GetJson();

                PdfExport_POST postToApi = new PdfExport_POST();
                // Each post is awaited before the next chunk is built, so the parts reach the API
                // strictly in order.
                string response = await postToApi.Go(json);
                responses.Add(response);

                try
                {
                    // If the response is not parseable JSON, the filename stays as it was and the
                    // loop still goes on to the error check below.
                    var pdfExportResponse = JsonConvert.DeserializeObject<PdfExport_Result>(response);
                    if (pdfExportResponse != null)
                    {
                        if (i == 0)
                            simpleFilename = pdfExportResponse.UploadedFileName;
                    }
                }
                catch (Exception ex)
                {

                }

                // Any response containing "error", in any letter case, stops the upload by
                // throwing, and the responses already collected are not returned.
                if (response.ToLower().Contains("error"))
                {
                    throw new Exception("TeamBinder API returned error " + response + ".");
                }
            }

            return responses;
        }
    }

}
