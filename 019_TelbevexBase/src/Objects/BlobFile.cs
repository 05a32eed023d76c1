/*
 * Models a stored file: its binary Contents plus five metadata values kept in SystemAtts, where
 * SysAttIdx gives the position of each slot. The Get* methods and the typed properties both read
 * those slots through the slot's DataRec. They return null when no record is present, or 0 for the
 * numeric Get* methods. The property setters write into the same slots. IsImage and IsPdf classify
 * the file from the FileExtension slot alone and never look at Contents.
 */
using System;
using System.Collections.Generic;

namespace Telbevex.Base.Objects
{
    public class BlobFile : Obj
    {

        public int AttachmentSequence { get; set; }
        public Byte[] Contents { get; set; }

        /// <summary>
        /// determines if this blob is an image or not.
        /// </summary>
        /// <returns></returns>
        public bool IsImage()
        {
            // Only the extension slot is checked: ".JPG" loses its dot and is lowercased to "jpg",
            // which matches. A missing extension returns false, and so does an empty one. Replace
            // removes every dot, so "tar.gz" becomes "targz" and matches nothing.
            string sExt = GetFileExtension();

            if (sExt == null)
            { return false; }

            string sTest = sExt.Replace(".", "").ToLower();
            if (sTest == "bmp" || sTest == "png" || sTest == "jpg" || sTest == "jpeg")
            {
                return true;
            }

            return false;
        }

        public bool IsPdf()
        {
            string sExt = GetFileExtension();
            if (sExt == null)
            { return false; }

            return sExt.Replace(".", "").ToLower() == "pdf";
        }


        // accessors for SystemAtts
        public int GetBlobTable_id()
        {
            // The cast truncates the stored double, so 12.9 becomes 12; a slot without a DataRec
            // yields 0.
            return (int)(this.SystemAtts[(int)SysAttIdx.BlobTable_id].DataRec?.vDouble() ?? 0);
        }
        public int GetBlobSize()
        {
            return (int)(this.SystemAtts[(int)SysAttIdx.BlobSize].DataRec?.vDouble() ?? 0);
        }
        public string GetOriginalName()
        {
            return this.SystemAtts[(int)SysAttIdx.OriginalName].DataRec?.vString();
        }
        public string GetFileExtension()
        {
            return this.SystemAtts[(int)SysAttIdx.FileExtension].DataRec?.vString();
        }
        public bool? GetIsCompressed()
        {
            return this.SystemAtts[(int)SysAttIdx.IsCompressed].DataRec?.vBoolean();
        }

        // Typed accessors over the metadata stored in SystemAtts.

        [System.Text.Json.Serialization.JsonIgnore][Newtonsoft.Json.JsonIgnore]
        public double? BlobTable_id
        {
            get { return SystemAtts[(int)SysAttIdx.BlobTable_id].DataRec?.vDouble(); }
            // The assignment dereferences DataRec, so it relies on EnsureDataRec leaving a record
            // in this slot first; the nullable double is stored as is.
            set { EnsureDataRec((int)SysAttIdx.BlobTable_id); SystemAtts[(int)SysAttIdx.BlobTable_id].DataRec.v = value; }
        }

        /// <summary>
        /// Both System.Text.Json and Newtonsoft.Json skip these wrappers; they only read and write
        /// SystemAtts slots.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore][Newtonsoft.Json.JsonIgnore]
        public double? BlobSize
        {
            get { return SystemAtts[(int)SysAttIdx.BlobSize].DataRec?.vDouble(); }
            set { EnsureDataRec((int)SysAttIdx.BlobSize); SystemAtts[(int)SysAttIdx.BlobSize].DataRec.v = value; }
        }

        [System.Text.Json.Serialization.JsonIgnore][Newtonsoft.Json.JsonIgnore]
        public string OriginalName
        {
            get { return SystemAtts[(int)SysAttIdx.OriginalName].DataRec?.vString(); }
            set { EnsureDataRec((int)SysAttIdx.OriginalName); SystemAtts[(int)SysAttIdx.OriginalName].DataRec.v = value; }
        }

        [System.Text.Json.Serialization.JsonIgnore][Newtonsoft.Json.JsonIgnore]
        public string FileExtension
        {
            get { return SystemAtts[(int)SysAttIdx.FileExtension].DataRec?.vString(); }
            set { EnsureDataRec((int)SysAttIdx.FileExtension); SystemAtts[(int)SysAttIdx.FileExtension].DataRec.v = value; }
        }

        [System.Text.Json.Serialization.JsonIgnore][Newtonsoft.Json.JsonIgnore]
        public bool? IsCompressed
        {
            get { return SystemAtts[(int)SysAttIdx.IsCompressed].DataRec?.vBoolean(); }
            set { EnsureDataRec((int)SysAttIdx.IsCompressed); SystemAtts[(int)SysAttIdx.IsCompressed].DataRec.v = value; }
        }

        /// <summary>
        /// Each value is the position of the matching entry in SystemAtts. Reordering the Add calls
        /// without updating this enum makes every accessor read the wrong slot.
        /// </summary>
        public enum SysAttIdx
        {
            BlobTable_id = 0,
            BlobSize = 1,
            OriginalName = 2,
            FileExtension = 3,
            IsCompressed = 4
        };

        public override ObjTypes A
        {
            get { return ObjTypes.BlobFile; }
        }

        public override List<DataAtt> SystemAtts
        {
            get
            {
                if (_SystemAtts == null)
                {
                    // The list is built once and cached in _SystemAtts. Every entry's B is the
                    // owner's ObjTypes value and each id (1101 to 1105) is fixed, so the list
                    // always holds exactly five entries in SysAttIdx order.
                    _SystemAtts = new List<DataAtt>();

                    _SystemAtts.Add(new DataAtt() { id = 1101, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "BlobTable_id", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1102, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "BlobSize", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1103, B = (int)A, C = DataAtt.DataTypes.String, D = "OriginalName", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1104, B = (int)A, C = DataAtt.DataTypes.String, D = "FileExtension", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1105, B = (int)A, C = DataAtt.DataTypes.Boolean, D = "IsCompressed", E = DataAtt.Category.System });
                }

                return _SystemAtts;
            }
        }
    }
}
