/*
 * Deletes, finds, reads and writes stored file objects. Writing first adds the object record to
 * get its id and system data records, then stores the bytes separately and fills those records by
 * slot: 0 the stored row id, 1 the size, 2 the name, 3 the extension. Reading from an external
 * wrapper fills these slots, and slot 4, by attribute id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.External;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Deletions;

namespace Telbevex.Ext.ADO.Extensions
{
    public static class EBlob
    {
        /// <summary>
        /// Loads the object by id, lets the helper collect what must go, then deletes;
        /// PrepareForDelete has to run before Delete.
        /// </summary>
        public static async Task DeleteBlobFile_ForPC(DbConn dbAE, int id)
        {
            var helper = new DeleteHelperProject();
            var blobfile = EObj.GetNewObj(dbAE, id);
            helper.PrepareForDelete(blobfile, dbAE);
            helper.Delete(dbAE);
        }

        public static async Task DeleteBlobFile_ForTeam(DbConn dbAE, int id)
        {
            var helper = new DeleteHelperTeam();
            var blobfile = EObj.GetNewObj(dbAE, id);
            helper.PrepareForDelete(blobfile, dbAE);
            helper.Delete(dbAE);
        }

        public static async Task<List<BlobFile>> GetBlobsForActivities(DbConn dbAE, List<int> ids)
        {
            // A null or empty list returns early, which also keeps the IN clause from being empty.
            if (ids == null || ids.Count == 0) return new List<BlobFile>();
            // Two hops through tblRel: rtA 39 links from the given ids to intermediate objects,
            // then rtA 40 links from those to files; distinct keeps a file reached by two paths
            // from loading twice.
            string sqlGet = $@"select distinct ude_bf.idC from tblRel ai_ude
inner join tblRel ude_bf on ude_bf.idP = ai_ude.idC and ude_bf.rtA = 40
where ai_ude.rtA = 39  and ai_ude.idP in ({string.Join(",", ids)})  ";
            List<BlobFile> ret = new List<BlobFile>();
            var dt = dbAE.ExDt(sqlGet);
            foreach (DataRow row in dt.Rows)
            {
                BlobFile blobFile = (BlobFile)EObj.GetNewObj(dbAE, (int)row[0]);
                if (blobFile != null)
                {
                    ret.Add(blobFile);
                }
            }
            return ret;
        }

        public static async Task<byte[]> LoadFileContents_NoCacheAsync(DbConn dbAE, int blob_id)
        {
            return await dbAE.GetBlob(blob_id);
        }

        public static BlobFile LoadFileContents_External(XObj wrapper,DbConn dbDAD,bool includeBinaryData)
        {
            int blob_id = 0;
            var ret = new BlobFile();
            foreach(var att in wrapper.SystemAtts)
            {
                switch (att.id)
                {
                    case 2298:
                        // The stored row id arrives as a double and is truncated to int; without
                        // this attribute it stays 0.
                        blob_id = (int)att.DataRec.vDouble();
                        ret.SystemAtts[0].DataRec = att.DataRec;
                        break;
                    case 2433:
                        var filesize = att.DataRec.vBoolean();
                        ret.SystemAtts[4].DataRec = att.DataRec;
                        break;
                    case 2294:
                        ret.SystemAtts[3].DataRec = att.DataRec;// fileext
                        break;
                    case 2295:
                        ret.SystemAtts[2].DataRec = att.DataRec;// filename
                        break;
                    case 2297:
                        ret.SystemAtts[1].DataRec = att.DataRec;
                        break;
                    case 2296:
                        break;
                    default:
                        break;
                }
            }

            // Bytes are read from the second connection only when the caller asks for them.
            if(includeBinaryData)
            {
                string sql = "select FileData from vwFilesData where id = " + blob_id.ToString();
                ret.Contents = (byte[])dbDAD.ExSc(sql,30,true);
            }

            return ret;
        }

        /// <summary>
        /// The add must come first so the system data records exist for the updates below, and the
        /// bytes are inserted before slot 0 can get their row id.
        /// </summary>
        public static async Task<int> WriteBlob(DbConn dbAE, int user_id, FileAddition file,long actualFileSize)
        {
            BlobFile blob = new BlobFile();
            blob.D = file.Filename;

            var IdAndSystemData = EObj.AddAndReturnIdAndSystemData_backendOnly(blob, dbAE);
            blob.id = IdAndSystemData.Item1;
            blob.SystemAtts = IdAndSystemData.Item2;

            blob.Contents = file.BinaryData;
            int dbBlobID = await dbAE.InsertBlob(blob.Contents, 0);

            // Slot 1 gets the size the caller measured, not the length of BinaryData.
            EDat.Update_backendOnly(blob.SystemAtts[1].DataRec, dbAE, actualFileSize.ToString(),user_id);

            // Row ID
            EDat.Update_backendOnly(blob.SystemAtts[0].DataRec, dbAE, dbBlobID.ToString(), user_id);

            // File type
            EDat.Update_backendOnly(blob.SystemAtts[3].DataRec, dbAE, file.FileExtension, user_id);
 
            // File name
            EDat.Update_backendOnly(blob.SystemAtts[2].DataRec, dbAE, file.Filename, user_id);
            // Returns the object id, not the stored row id.
            return blob.id;
        }

        /// <summary>
        /// Overwrites any file already at that path.
        /// </summary>
        public static void WriteToFile(string filename,byte[] bytes)
        {           
            File.WriteAllBytes(filename, bytes);
        }
    }
}
