/*
 * Defines plain connection records and XObj, an Obj subtype that adds a project number, a
 * modification time, display strings and summary attributes. XLowLevelConn derives from
 * XHighLevelConn, so each low-level record carries every high-level field plus connection-point
 * and wire fields. XObj classifies a file as image or PDF from the value of its SystemAtts entry
 * named FileExtension. GetIconName maps a data-source category and two integer codes to an icon
 * file name.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Telbevex.Base.Objects;
using Telbevex.Base.CompositeObjects;

namespace Telbevex.Base.External
{
    //**********************************************************************
    //**********************************************************************
    public class XHighLevelConn
    {
        /// <summary>
        /// Plain settable fields and a parameterless constructor, so an instance can be created
        /// empty and then filled field by field; nothing here checks or links the values.
        /// </summary>
        public Int32 Project { get; set; }
        public string Component_Description { get; set; }
        public Int32 Component_id { get; set; }
        public Int32 Component_idSubType { get; set; }
        public string Connector_Description { get; set; }
        public Int32 Connector_id { get; set; }
        public Int32 Connector_idSubType { get; set; }
        public Int32 HighLevelConnection_id { get; set; }
        public string OppositeComponent_Description { get; set; }
        public Int32 OppositeComponent_id { get; set; }
        public Int32 Position { get; set; }
        public Int32 Side { get; set; }
        public XHighLevelConn() { }

    }

    //**********************************************************************
    //**********************************************************************
    public class XLowLevelConn : XHighLevelConn
    {
        /// <summary>
        /// Adds connection-point and wire fields to the inherited high-level ones, so a low-level
        /// record can be passed anywhere a high-level record is expected.
        /// </summary>
        public Int32 Component_LowLevel_id { get; set; }
        public string Component_ConnPnt_Description { get; set; }
        public Int32 Component_ConnPnt_HasGroupings { get; set; }
        public Int32 Component_ConnPnt_id { get; set; }
        public Int32 ConnectorWire_id { get; set; }
        public string ConnectorWire_Description { get; set; }
        public string ConnectorWire_Marker { get; set; }
        public Int32 ConnectorWire_isSingleWire { get; set; }
        public Int32 LowLevelConnection_id { get; set; }
        public string OppositeComponent_ConnPnt_Description { get; set; }
        public Int32 OppositeComponent_ConnPnt_id { get; set; }
        public XLowLevelConn() { }
    }

    //**********************************************************************
    //**********************************************************************

    public class XObj : Obj
    {
        #region Additional Properties
        public DateTime? LastModified { get; set; }
        public int Project { get; set; }
        #endregion

        #region SummaryAtts
        /// <summary>
        /// Backing list for SummaryAtts; it stays null until the getter first runs.
        /// </summary>
        protected List<DataAtt> _SummaryAtts;
        /// <summary>
        /// The getter never returns null: assigning null makes the next read create a fresh empty
        /// list, and any earlier entries are gone.
        /// </summary>
        public virtual List<DataAtt> SummaryAtts { get { if(_SummaryAtts == null) _SummaryAtts = new List<DataAtt>(); return _SummaryAtts; } set { _SummaryAtts = value; } }
        #endregion

        public string LocationString { get; set; }

        public string TypeString { get; set; }
        public string IconString { get; set; }
        public string LayerString { get; set; }

        public string OtherString { get; set; }

        #region Image/File Utility
        public bool IsImageFile()
        {
            // A missing SystemAtts list, a missing FileExtension entry or an entry without a
            // DataRec all count as not an image.
            if (SystemAtts == null) return false;

            // Takes the first entry whose D equals FileExtension exactly, with case counting;
            // later entries with the same D are ignored.
            DataAtt da = SystemAtts.Find(x => x.D == "FileExtension");
            if (da == null || da.DataRec == null) return false;

            // Lower-cases the stored value and tests for a substring, so ".PNG" and "jpeg" both
            // match; the value need not be exactly an extension.
            if (da.DataRec.vString().ToLower().Contains("png") || da.DataRec.vString().ToLower().Contains("jpg") || da.DataRec.vString().ToLower().Contains("jpeg"))
                return true;

            return false;
        }

        public bool IsPdfFile()
        {
            if (SystemAtts == null) return false;
            DataAtt da = SystemAtts.Find(x => x.D == "FileExtension");
            if (da == null || da.DataRec == null) return false;

            // Same lookup as IsImageFile; ".PDF" lower-cases to ".pdf" and matches.
            if (da.DataRec.vString().ToLower().Contains("pdf"))
                return true;

            return false;
        }
        #endregion
        /// <summary>
        /// Only DAD_v13 and DAD_v14 get specific icons; a picks the branch, and b is looked at only
        /// in the folder and node branches. For example (DAD_v14, 14, 1053) gives
        /// ic_folder_gold.png, while (DAD_v14, 14, 7) falls to ic_folder_blue.png.
        /// </summary>
        public static string GetIconName(DbConnInfo.Category dataSourceType, int a, int b)
        {
            switch (dataSourceType)
            {
                case DbConnInfo.Category.DAD_v13:
                case DbConnInfo.Category.DAD_v14:
                    // The checks on a run in order and each returns at once, so the first matching
                    // value decides the icon.
                    if (a == 27)
                        return "ic_attribute_blue.png";
                    if (a == 9)
                        return "ic_tagged_blue.png";
                    if (a == 10)
                        return "ic_cable_blue.png";
                    if (a == 69)
                        return "ic_filter_blue.png";
                    if (a == 14)
                    {
                        //folders
                        switch (b)
                        {
                            case 1053:
                                return "ic_folder_gold.png";
                            case 1330: //projects
                            case 1434: //permits
                            case 1466: //bookshelf
                                return "ic_folder_red.png";
                            case 1317:
                            case 1444:

                                return "ic_folder_green.png";
                            default:
                                return "ic_folder_blue.png";
                        }
                    }
                    if (a == 59)
                    {
                        //node
                        switch (b)
                        {
                            case 1295: //database
                            case 1342: //project system
                            case 1278: //activity noun tree
                                return "ic_tree_black.png";
                            default:
                                return "ic_tree_blue.png";
                        }
                    }
                    // must be some other object
                    return "ic_unknown_blue.png"; ;
                // Any other category returns the generic unknown icon whatever a and b are.
                default:
                    return "ic_unknown_blue.png";
            }
        }

        /// <summary>
        /// Adds nothing to the text the base class produces.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }
        #region Base Class Stuff
        /// <summary>
        /// Reports DADXObj as the object type for every XObj.
        /// </summary>
        public override ObjTypes A { get { return ObjTypes.DADXObj; } }
        #endregion
    }
}
