/*
 * Defines an attribute definition (DataAtt) and the value record (DataRec) that can hang off it.
 * DataAtt reads the base integer field C as a DataTypes value and E as a Category. Only attributes
 * in the ActivityTemplate category get the eight system attributes, which carry settings such as
 * the PDF exclude flag, section column count and comment toggle. The helpers for those settings
 * find the system attribute by fixed id and use its DataRec, so on other categories they read
 * defaults and their setters do nothing. DataRec holds one raw value v plus its type dt and
 * converts it on demand to bool, date, double or string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Telbevex.Base.Objects
{
    public class DataAtt : Obj
    {

        public enum DataTypes
        {
            None = 0,                   // type agnostic
            String = 1,
            Date = 2,
            Numeric = 3,
            Boolean = 4,
            Hyperlink = 5,
            Currency = 6,
            PickList = 7,
            Barcode = 9,
            GeoCoords = 10,
            SectionHeader = 11,         // pdf section header
            Time = 12,
            TextBlock = 13,
            ImageBlock = 14,
            AttachmentBlock = 15,
            HyperlinkBlock = 16,
            SimGroupAttribute = 17,
            SetHeader = 18,
        }

        public enum Category
        {
            System = 1,
            User = 2,
            ActivityTemplate = 3,
            Project = 4,
            ExternalSummary = 5,
            ExternalSystem = 6,
        }

        /// <summary>
        /// Casts the base integer both ways; an integer with no enum member still round-trips as an
        /// unnamed Category value.
        /// </summary>
        public virtual Category E
        {
            get
            {
                return (Category)base.E;
            }
            set
            {
                base.E = (int)value;
            }
        }

        /// <summary>
        /// Matches the number of system attributes created for an ActivityTemplate-category
        /// attribute; other categories get none.
        /// </summary>
        public const int SystemAttCount = 8;

        public virtual DataTypes C
        {
            get
            {
                return (DataTypes)base.C;
            }
            set
            {
                base.C = (int)value;
            }
        }

        public int Slot { get; set; } = 1;

        public DataRec DataRec { get; set; }

        // ---- Named-set membership. NULL = ordinary attribute.
        public int? SetId { get; set; }
        public string SetName { get; set; }
        /// <summary>
        /// Id of the node this attribute mirrors. NULL = ordinary attribute.
        /// </summary>
        public int? ShadowOfId { get; set; }
        /// <summary>
        /// Only a positive id counts; null, 0 or a negative id means an ordinary attribute.
        /// </summary>
        public bool IsShadow() => ShadowOfId != null && ShadowOfId > 0;

        public bool IsSetHeader()
        { return C == DataTypes.SetHeader; }

        // ---- SectionHeader layout: optional 1–3 column flow.
        // Stored at SystemAtt id 1007; absent/0/out-of-range = one column.
        // Only meaningful when C == SectionHeader.
        public const int ATT_SectionColumns = 1007;
        public const int ATT_CommentsEnabled = 1008;

        /// <summary>Flow columns for a SectionHeader: 1–3, else 0 (not a column section / default 1).</summary>
        public int SectionColumns()
        {
            // Worked cases: a stored "2.6" parses to 2.6 and rounds to 3, while "2.5" rounds to 2
            // because Math.Round defaults to round-half-to-even. "4", "0" or "abc" give 0. Parsing
            // uses the invariant culture, so a dot is the decimal separator whatever the machine's
            // culture.
            if (C != DataTypes.SectionHeader) return 0;
            // Lookup is by fixed id, not by SysAttIdx position. Any null along the way (no system
            // attributes, no such entry, no DataRec) ends as a null string and so as 0.
            string s = SystemAtts?.FirstOrDefault(x => x.id == ATT_SectionColumns)?.DataRec?.vString();
            if (string.IsNullOrWhiteSpace(s)) return 0;
            if (!double.TryParse(s, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out double d)) return 0;
            int n = (int)Math.Round(d);
            return (n >= 1 && n <= 3) ? n : 0;
        }

        /// <summary>Set flow columns (1–3; stores invalid as 0). Creates the rec if absent.</summary>
        public void SetSectionColumns(int columns)
        {
            // The value can only be stored where the system attribute exists, that is on an
            // ActivityTemplate-category attribute; elsewhere the call returns without storing
            // anything. Unlike SectionColumns, this method does not check the data type.
            DataAtt rec = SystemAtts?.FirstOrDefault(x => x.id == ATT_SectionColumns);
            if (rec == null) return;
            // Out-of-range input is normalised before storing, so 5 becomes "0" and 2 becomes "2",
            // and the value is written as an invariant-culture string rather than a number.
            string val = (columns >= 1 && columns <= 3 ? columns : 0)
                .ToString(System.Globalization.CultureInfo.InvariantCulture);
            // A new record takes the system attribute's id, this attribute's id as owner and the
            // system attribute's type (Numeric). An existing record keeps its other fields and
            // only its value changes.
            if (rec.DataRec == null)
                rec.DataRec = new DataRec(rec.id, this.id, rec.C, val);
            else
                rec.DataRec.v = val;
        }

        /// <summary>SetHeader comment toggle: true when comment collection is enabled for the set.</summary>
        public bool HasComments()
        {
            // The flag is read only for SetHeader attributes. DataRec.vBoolean turns the stored
            // "1"/"0" string into a bool, and a missing record reads as false.
            if (C != DataTypes.SetHeader) return false;
            var rec = SystemAtts?.FirstOrDefault(x => x.id == ATT_CommentsEnabled)?.DataRec;
            return rec != null && rec.vBoolean();
        }

        /// <summary>Set the SetHeader comment toggle. Creates the rec if absent.</summary>
        public void SetHasComments(bool enabled)
        {
            // Writes "1" or "0" as a string, the form vBoolean reads back. Like the other setters
            // it does not check the data type, and it does nothing without the system attribute.
            DataAtt rec = SystemAtts?.FirstOrDefault(x => x.id == ATT_CommentsEnabled);
            if (rec == null) return;
            if (rec.DataRec == null)
                rec.DataRec = new DataRec(rec.id, this.id, rec.C, enabled ? "1" : "0");
            else
                rec.DataRec.v = enabled ? "1" : "0";
        }

        // ---- SectionHeader PDF export: exclude flag.
        // Stored as a Boolean DataRec at SystemAtt id 1006; absent/false = include.
        public const int ATT_ExcludeFromPdf = 1006;

        /// <summary>Whether this SectionHeader is excluded from PDF export (rec absent/false = include).</summary>
        public bool IsExcludedFromPdf()
        {
            // The flag is honoured only for SectionHeader attributes, so a value stored on another
            // type is ignored here.
            if (C != DataTypes.SectionHeader) return false;
            var rec = SystemAtts?.FirstOrDefault(x => x.id == ATT_ExcludeFromPdf)?.DataRec;
            return rec != null && rec.vBoolean();
        }

        /// <summary>Set the SectionHeader export flag. Creates the rec if absent.</summary>
        public void SetExcludedFromPdf(bool exclude)
        {
            // Same storage pattern as SetHasComments, writing "1" or "0" into the record with id
            // 1006.
            DataAtt rec = SystemAtts?.FirstOrDefault(x => x.id == ATT_ExcludeFromPdf);
            if (rec == null) return;
            if (rec.DataRec == null)
                rec.DataRec = new DataRec(rec.id, this.id, rec.C, exclude ? "1" : "0");
            else
                rec.DataRec.v = exclude ? "1" : "0";
        }

        /// <summary>
        /// Fixed ids of selected system attributes, used for lookups by id; SysAttIdx gives their
        /// list positions, so ExcludeFromPdf is id 1006 at index 5.
        /// </summary>
        public enum SysAttId
        {
            PickListValues = 1003,
            CategoryTag = 1004,
            ExcludeFromPdf = 1006,
            SectionColumns = 1007,
            CommentsEnabled = 1008,
        }
        /// <summary>
        /// Positions in the list built by SystemAtts; they are only valid when that list is
        /// populated, that is for the ActivityTemplate category.
        /// </summary>
        public enum SysAttIdx
        {
            LongDescription = 0,
            Required = 1,
            PickListValues = 2,
            CategoryTag = 3,
            DefaultValue = 4,
            ExcludeFromPdf = 5,
            SectionColumns = 6,
            CommentsEnabled = 7,
        };

        public override List<DataAtt> SystemAtts
        {
            get
            {
                if (_SystemAtts == null)
                {
                    _SystemAtts = new List<DataAtt>();

                    // The category is read only when the list is first built and cached, so
                    // changing E afterwards does not add or remove system attributes.
                    if (E == Category.ActivityTemplate)
                    {
                        _SystemAtts.Add(new DataAtt() { id = 1001, B = (int)A, C = DataTypes.String, D = "Long Description", E = Category.System });
                        _SystemAtts.Add(new DataAtt() { id = 1002, B = (int)A, C = DataTypes.Boolean, D = "Required", E = Category.System });
                        _SystemAtts.Add(new DataAtt() { id = 1003, B = (int)A, C = DataTypes.String, D = "PickListValues", E = Category.System });
                        _SystemAtts.Add(new DataAtt() { id = 1004, B = (int)A, C = DataTypes.String, D = "CategoryTag", E = Category.System });
                        _SystemAtts.Add(new DataAtt() { id = 1005, B = (int)A, C = DataTypes.String, D = "DefaultValue", E = Category.System });
                        _SystemAtts.Add(new DataAtt() { id = 1006, B = (int)A, C = DataTypes.Boolean, D = "ExcludeFromPdf", E = Category.System });
                        _SystemAtts.Add(new DataAtt() { id = 1007, B = (int)A, C = DataTypes.Numeric, D = "Columns", E = Category.System });
                        _SystemAtts.Add(new DataAtt() { id = 1008, B = (int)A, C = DataTypes.Boolean, D = "Comments", E = Category.System });
                    }
                }



                return _SystemAtts;
            }
        }


        //----------------------------------------------------------------------------
        // Returns an icon that represents the specified Attribute data type.
        //----------------------------------------------------------------------------
        public static AppIcon IconFor(DataTypes dt)
        {

            // HyperlinkBlock shares the hyperlink icon and TextBlock uses the rename icon. Types
            // without a case, such as Time, ImageBlock, SectionHeader and SetHeader, fall to
            // FieldUnknown.
            switch (dt)
            {
                case DataTypes.None: return AppIcon.FieldAttribute;
                case DataTypes.String: return AppIcon.FieldText;
                case DataTypes.Date: return AppIcon.FieldDate;
                case DataTypes.Numeric: return AppIcon.FieldNumeric;
                case DataTypes.Boolean: return AppIcon.FieldBoolean;
                case DataTypes.Hyperlink: return AppIcon.FieldHyperlink;
                case DataTypes.Currency: return AppIcon.FieldCurrency;
                case DataTypes.PickList: return AppIcon.FieldPickList;
                case DataTypes.Barcode: return AppIcon.FieldBarcode;
                case DataTypes.GeoCoords: return AppIcon.FieldGeo;
                case DataTypes.HyperlinkBlock: return AppIcon.FieldHyperlink;
                case DataTypes.TextBlock: return AppIcon.Rename;
                case DataTypes.AttachmentBlock: return AppIcon.FieldAttach;
                default: return AppIcon.FieldUnknown;
            }
        }
        public string ToDebugString()
        {
            string sDebug = "";
            sDebug = $"{A}: id: {id}, B: {B}, C: {C}, D: {D}, E: {E}. ";
            // The category test comes first, so index 0 is only read when the eight-entry list
            // exists; for other categories the list is empty.
            if (E == Category.ActivityTemplate && SystemAtts[(int)SysAttIdx.LongDescription].DataRec != null)
            {
                sDebug += "LongDesc: " + SystemAtts[(int)SysAttIdx.LongDescription].DataRec.vString() + " ";
            }

            if (DataRec == null)
            {
                sDebug += "DataRec is null";
            }
            else
            {
                sDebug += DataRec.ToDebugString();
            }
            return sDebug;
        }

        public override AppIcon GetIcon()
        {
            return IconFor(C);
        }

        public override ObjTypes A
        {
            get { return ObjTypes.DataAtt; }
        }

    }

    /// <summary>
    /// One stored value: v is the raw object and dt says how to interpret it. In the DataAtt
    /// setters, idA receives the system attribute's id and idO the id of the attribute carrying the
    /// value.
    /// </summary>
    public class DataRec
    {
        /// <summary>
        /// Both serializers leave the last-modified fields out of JSON output.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public DateTime? LastModified_Date { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public int? LastModified_UserId { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public string LastModified_User { get; set; }

        public DataAtt.DataTypes dt { get; set; }
        public int idA { get; set; }
        public int idD { get; set; }
        public int idO { get; set; }
        public object v { get; set; }

        //--------------------------------------------------------------------
        // Parameterless constructor needed for PetaPoco framework.
        //--------------------------------------------------------------------
        public DataRec() { }


        /// <summary>
        /// Leaves idD at 0; the DataAtt setters use this constructor with a string value.
        /// </summary>
        public DataRec(int idA, int idO, DataAtt.DataTypes dt, string v)
        {
            this.idA = idA;
            this.idO = idO;
            this.dt = dt;
            this.v = v;
        }

        public DataRec(int idA, int idD, int idO, DataAtt.DataTypes dt, object v)
        {
            this.idA = idA;
            this.idD = idD;
            this.idO = idO;
            this.dt = dt;
            this.v = v;
        }


        public bool vBoolean()
        {
            // Examples: true or "1" give true. "0", "false", "yes" and unparsable strings give
            // false, because TryParse leaves b false on failure. Values that are neither bool nor
            // string, such as the integer 1, also give false.
            if (v == null)
            {
                return false;
            }
            else if (v is bool)
            {
                return (bool)v;
            }
            else if (v is string)
            {
                if ((string)v == "1")
                { return true; }
                if ((string)v == "0")
                { return false; }

                bool b = false;
                bool r = bool.TryParse((string)v, out b);
                return b;
            }

            return false;
        }

        public DateTime? vDate()
        {
            return Helpers.DateFromObject(v);
        }

        //----------------------------------------------------------------
        // Return as double, typically from a numeric att
        //----------------------------------------------------------------
        public double vDouble()
        {
            return Helpers.DoubleFromObject(v);
        }


        //----------------------------------------------------------------
        // Unquoted string representation. A Date att converts to its short
        // date, and degrades to "" when unconvertible. GeoCoords are stored
        // as a raw JSON string and returned verbatim.
        //----------------------------------------------------------------
        public string vString()
        {
            return ToString();
        }

        public override string ToString()
        {
            // Null and DBNull are handled first, so no later branch sees either.
            if (v == null)
            {
                return "";
            }
            else if (v is System.DBNull)
            {
                return "";
            }
            else if (dt == DataAtt.DataTypes.String)
            {
                // A String-typed value is formatted with its own ToString even when v is not a
                // string.
                return v.ToString();
            }
            else if (dt == DataAtt.DataTypes.GeoCoords)
            {
                // Stored as a raw JSON string; return it verbatim.
                return (string)v;
            }
            else if (dt == DataAtt.DataTypes.Boolean)
            {
                // Booleans print as "1" or "0", following vBoolean's interpretation.
                return Convert.ToInt32(vBoolean()).ToString();
            }
            else if (dt == DataAtt.DataTypes.Numeric)
            {
                // Numbers go through vDouble and print in the current culture's format.
                return vDouble().ToString();
            }
            else if (dt == DataAtt.DataTypes.Date)
            {
                // Convert the date to a printable date (in some instances
                // dates can come back in other formats).
                if (v is string || v is long)
                {
                    // Only short date
                    DateTime? dt = vDate();
                    // An unconvertible value gives "". A convertible one prints only the date
                    // part, in the current culture's short date format.
                    if (dt == null) { return ""; }
                    return dt.Value.ToShortDateString();
                }
                else
                {
                    // Values of any other type, such as a DateTime object, also give an empty
                    // string.
                    return "";
                }
            }
            else
            {
                // For anything else return it in a string
                if (v is string)
                {
                    // Types without their own branch return only string values; anything else
                    // gives an empty string.
                    return (string)v;
                }

                return "";
            }
        }

        //----------------------------------------------------------------
        // Developer debug string
        //----------------------------------------------------------------
        public string ToDebugString()
        {
            // Returns an empty string for every record, so DataAtt.ToDebugString adds nothing
            // after the attribute summary when a DataRec exists.
            return "";
        }
    }
}
