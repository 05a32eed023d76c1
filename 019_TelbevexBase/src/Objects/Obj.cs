/*
 * Defines a family of typed objects whose custom values live in a list of attribute definitions,
 * where each definition may hold a data record. Each subclass overrides the getter of A with a
 * fixed type and builds its own definition list the first time SystemAtts is read. Most named
 * properties then read, and setters write, the record at a fixed list position given by a
 * SysAttIdx enum; setters call EnsureDataRec first so a record exists. ObjFromType turns a type
 * value into a new instance named "No Name". AddEmptyDataRecs and CleanBeforeJson fill or prune
 * records in bulk, and pruning shortens the list that the positional getters rely on.
 */
using System;
using System.Collections.Generic;

namespace Telbevex.Base.Objects
{
    /// <summary>
    /// Holds the type A, the values B, C, D and E (D is what ToString returns), the id passed into
    /// new data records, and the attribute list. Every subclass in this namespace replaces the
    /// SystemAtts getter with a fixed list.
    /// </summary>
    public class Obj // root class (or base c# type)
    {
        public const int maximum_desc_length = 250;
        // regular system attributes

        public virtual ObjTypes A
        {
            // Plain auto-property here. Subclasses override only the getter with a constant, so a
            // set on them still writes this backing field, but reads keep returning the constant.
            get; set;
        } // specialized types will always have a root as the base class, their Type will be of a specialized value
        /// <summary>
        /// Forwards to A, so on a subclass it reports that subclass's constant rather than any
        /// stored value.
        /// </summary>
        public virtual ObjTypes ObjType => A;
        public virtual int B { get; set; }
        public virtual int C { get; set; }
        public string D { get; set; }
        public virtual int E { get; set; }

        /// <summary>
        /// Owner id passed into every DataRec built by AddEmptyDataRecs and EnsureDataRec. The
        /// DataRec constructor receives the value id holds at the moment of that call.
        /// </summary>
        public int id { get; set; }

        // corrosponding attribute values

        protected List<DataAtt> _SystemAtts;
        /// <summary>
        /// Creates an empty list on first read, so the base getter never returns null; assigning
        /// null through the setter just makes the next read create a fresh list. Subclasses
        /// override only the getter, so this setter still serves them, and a list assigned here is
        /// used as given, bypassing their builders and their ordering.
        /// </summary>
        public virtual List<DataAtt> SystemAtts
        {
            get
            {
                if ( _SystemAtts == null ) _SystemAtts = new List<DataAtt>();
                return _SystemAtts;
            }
            set
            {
                _SystemAtts = value;
            }
        }

        public Obj()
        {

        }

        /// <summary>
        /// Gives each attribute that lacks a record a new one holding "", built from the
        /// attribute's id, this object's id and the attribute's C. Existing records are left
        /// untouched, so calls after the first change nothing. Running CleanBeforeJson after it
        /// removes nothing, because no entry has a null record any more.
        /// </summary>
        public void AddEmptyDataRecs()
        {
            foreach ( DataAtt SAtt in SystemAtts )
            {
                if ( SAtt.DataRec == null )
                {
                    SAtt.DataRec = new DataRec(SAtt.id, this.id, SAtt.C, "");
                }
            }

        }

        /// <summary>
        /// Write-side helper for the typed setters: it makes sure the entry at idx has a record, so
        /// the setter can assign .v without a null check. idx is a list position, not an attribute
        /// id. A position past the end makes the List indexer throw ArgumentOutOfRangeException,
        /// for example position 10 when only three entries remain.
        /// </summary>
        protected void EnsureDataRec(int idx)
        {
            DataAtt att = SystemAtts[idx];
            // Only a missing record is created. An existing record keeps its value until the
            // caller overwrites .v.
            if (att.DataRec == null)
            {
                att.DataRec = new DataRec(att.id, this.id, att.C, "");
            }
        }

        /// <summary>
        /// Default icon for types that do not override it; Asset, Client, ResourceRole and
        /// DbConnInfo here return their own.
        /// </summary>
        public virtual AppIcon GetIcon()
        {
            return AppIcon.FieldUnknown;
        }

        /// <summary>
        /// Returns null unless a subclass overrides it; the nullable return lets callers tell "no
        /// secondary icon" apart from a real one.
        /// </summary>
        public virtual AppIcon? GetIconSecondary()
        {
            return null;
        }

        /// <summary>
        /// Bounds-checked read by position. With 3 entries, index 3 gives 2 &lt; 3 and returns null
        /// instead of throwing, while index 2 returns that entry's record, which is itself null
        /// when nothing was stored. A shortened list can still put a different attribute at a lower
        /// position.
        /// </summary>
        public DataRec GetSystemDataRec(int index)
        {
            if (SystemAtts == null || SystemAtts.Count - 1 < index) return null;
            return SystemAtts[index].DataRec;
        }

        /// <summary>
        /// Factory from a type value to a fresh instance. For every class defined here, the new
        /// instance's A returns the value passed in; for example, ObjTypes.Client yields a Client
        /// whose A is Client.
        /// </summary>
        public static Obj ObjFromType(ObjTypes type)
        {
            Obj rNew = null;

            // Unknown returns null here instead of reaching the default branch, so callers must
            // handle a null result as well as an exception.
            if (type == ObjTypes.Unknown) return rNew;
            switch (type)
            {
                case ObjTypes.Root:
                    rNew = new Root();
                    break;

                case ObjTypes.DataAtt:
                    rNew = new DataAtt();
                    break;

                case ObjTypes.DADXObj:
                    rNew = new External.XObj();
                    break;

                case ObjTypes.User:
                    rNew = new User();
                    break;

                case ObjTypes.ActivityTemplate:
                    rNew = new ActivityTemplate();
                    break;

                case ObjTypes.ActivityRuleset:
                    rNew = new ActivityRuleset();
                    break;

                case ObjTypes.ActivityInstance:
                    rNew = new ActivityInstance();
                    break;

                case ObjTypes.Client:
                    rNew = new Client();
                    break;

                case ObjTypes.Asset:
                    rNew = new Asset();
                    break;

                case ObjTypes.Project:
                    rNew = new Project();
                    break;

                case ObjTypes.BlobFile:
                    rNew = new BlobFile();
                    break;

                case ObjTypes.DbConnInfo:
                    rNew = new DbConnInfo();
                    break;

                case ObjTypes.DeviceRegistration:
                    rNew = new DeviceRegistration();
                    break;

                case ObjTypes.Folder:
                    rNew = new Folder();
                    break;

                case ObjTypes.FormattedOutput:
                    rNew = new FormattedOutput();
                    break;

                case ObjTypes.PayloadReceipt:
                    rNew = new PayloadReceipt();
                    break;

                case ObjTypes.PivotTree:
                    rNew = new PivotTree.PivotTree();
                    break;

                case ObjTypes.PivotTreeLevel:
                    rNew = new PivotTree.PivotTreeLevel();
                    break;

                case ObjTypes.PivotTreeLevelScope:
                    rNew = new PivotTree.PivotTreeLevelScope();
                    break;

                case ObjTypes.PivotTreeSavedReport:
                    rNew = new PivotTree.SavedReport();
                    break;

                case ObjTypes.PivotTreeSavedScope:
                    rNew = new PivotTree.SavedScope();
                    break;

                case ObjTypes.ProjectPlan:
                    rNew = new ProjectPlan();
                    break;

                case ObjTypes.RelParentUserExtended:
                    rNew = new RelParentUserExtended();
                    break;

                case ObjTypes.RelActivityInstanceUserCategoryExtended:
                    rNew = new RelActivityInstanceUserCategoryExtended();
                    break;

                case ObjTypes.Team:
                    rNew = new Team();
                    break;

                case ObjTypes.UserAccessEvent:
                    rNew = new UserAccessEvent();
                    break;
                case ObjTypes.UserDrivenEvent:
                    rNew = new UserDrivenEvent();
                    break;

                case ObjTypes.UserQualification:
                    rNew = new UserQualification();
                    break;

                case ObjTypes.UserQualificationType:
                    rNew = new UserQualificationType();
                    break;

                case ObjTypes.WorkPackage:
                    rNew = new WorkPackage();
                    break;

                case ObjTypes.WorkPackageType:
                    rNew = new WorkPackageType();
                    break;
                case ObjTypes.ResourceRole:
                    rNew = new ResourceRole();
                    break;
                case ObjTypes.ResourceAssignment:
                    rNew = new ResourceAssignment();
                    break;
                case ObjTypes.ResourceBookingEvent:
                    rNew = new ResourceBookingEvent();
                    break;

                case ObjTypes.WBSSettings:
                    rNew = new WBSSettings();
                    break;

                case ObjTypes.LinkNode:
                    rNew = new LinkNode();
                    break;

                case ObjTypes.Linker:
                    rNew = new Linker();
                    break;

                case ObjTypes.NetworkMap:
                    rNew = new NetworkMap();
                    break;

                case ObjTypes.AttributeSet:
                    rNew = new AttributeSet();
                    break;

                case ObjTypes.Dashboard:
                    rNew = new Dashboard();
                    break;
                // Any ObjTypes value without a case above lands here and throws, so each new type
                // needs its own case.
                default:
                    throw new Exception("Unsupport object type: " + type.ToString());
            }

            // Gives each created instance the placeholder name, which ToString then returns until
            // D is changed.
            if ( rNew != null )
            {
                rNew.D = "No Name";
            }
            
            return rNew;
        }

        /// <summary>
        /// Returns D as is, which stays null on instances that did not come from ObjFromType and
        /// never had D set; ProjectPlan replaces this with its due-date text.
        /// </summary>
        public override string ToString()
        {
            return D;
        }

        /// <summary>
        /// Drops every attribute whose record is null, so serialized output carries only entries
        /// that have a record. This shortens the list and shifts positions, and no builder runs
        /// again because _SystemAtts is no longer null. For example, on a PayloadReceipt with only
        /// JobMessage set, one entry remains and reading JobMessage then indexes position 10 of a
        /// one-element list, so positional getters must not be used on the object afterwards.
        /// </summary>
        public void CleanBeforeJson()
        {
            SystemAtts.RemoveAll(da => da.DataRec == null);
        }
    }

    /// <summary>
    /// Fifteen system attributes, each exposed through a typed property that maps to one position
    /// in the list built by the SystemAtts override below.
    /// </summary>
    public class PayloadReceipt : Obj
    {
        /// <summary>
        /// Positions into SystemAtts, not attribute ids; the ids 1561 to 1575 are set separately in
        /// the builder. Values 0 to 14 must follow the builder's Add order exactly, or every
        /// property reads the wrong entry.
        /// </summary>
        public enum SysAttIdx
        {
            ReceivedDateTimeTicks = 0,
            ReceivedViaMethod = 1,
            ReceivedJson = 2,
            ReceivedChangeSetCount = 3,
            ReceiptJson = 4,
            ReceiptProcessTime = 5,

            LocalClientSubmittedTicks = 6,
            LocalClientUniqueActionId = 7,

            JobActivitiesSaved = 8,
            JobNotSavedActivityIds = 9,
            JobMessage = 10,
            JobStartedTicks = 11,
            JobFinishedTicks = 12,
            JobUserTelbevexId = 13,
            JobSavedActivityIds = 14,
        }

        /// <summary>
        /// Only the getter is overridden, so the reported type is always PayloadReceipt, and the
        /// builder writes it into each entry's B.
        /// </summary>
        public override ObjTypes A
        {
            get
            {
                return ObjTypes.PayloadReceipt;
            }
        }

        /// <summary>
        /// ReceivedViaMethod stores a double, so these values go in and come out as numbers;
        /// nothing in this class converts between this enum and that property.
        /// </summary>
        public enum ReceivalMethods
        {
            Unspecified = 0,
            DesktopADO = 1,
            DesktopAPI = 2,
            MobileAPI = 3,
            Other = 99
        }

        /// <summary>
        /// Ignored by both System.Text.Json and Newtonsoft, so the value is serialized only inside
        /// SystemAtts' records and not twice.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public DateTime? ReceivedDateTimeTicks
        {
            get
            {
                // Returns null when no record exists yet and does not create one; only the setter
                // creates records.
                return this.SystemAtts[(int)PayloadReceipt.SysAttIdx.ReceivedDateTimeTicks].DataRec?.vDate();
            }
            set
            {
                // Must run before the assignment, because a freshly built list has null records
                // and .v would otherwise be reached through null.
                EnsureDataRec((int)SysAttIdx.ReceivedDateTimeTicks);
                // Assigning null still leaves a record in place, so CleanBeforeJson keeps this
                // entry.
                this.SystemAtts[(int)PayloadReceipt.SysAttIdx.ReceivedDateTimeTicks].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public double? ReceivedViaMethod
        {
            get
            {
                // The stored number comes back as a double, for example 2.0; matching it to
                // ReceivalMethods needs an explicit cast.
                return this.SystemAtts[(int)PayloadReceipt.SysAttIdx.ReceivedViaMethod].DataRec?.vDouble();
            }
            set
            {
                EnsureDataRec((int)SysAttIdx.ReceivedViaMethod);
                this.SystemAtts[(int)PayloadReceipt.SysAttIdx.ReceivedViaMethod].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string ReceivedJson
        {
            get
            {
                return this.SystemAtts[(int)PayloadReceipt.SysAttIdx.ReceivedJson].DataRec?.vString();
            }
            set
            {
                EnsureDataRec((int)SysAttIdx.ReceivedJson);
                this.SystemAtts[(int)PayloadReceipt.SysAttIdx.ReceivedJson].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public double? ReceivedChangeSetCount
        {
            get
            {
                return this.SystemAtts[(int)PayloadReceipt.SysAttIdx.ReceivedChangeSetCount].DataRec?.vDouble();
            }
            set
            {
                EnsureDataRec((int)SysAttIdx.ReceivedChangeSetCount);
                this.SystemAtts[(int)PayloadReceipt.SysAttIdx.ReceivedChangeSetCount].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string ReceiptJson
        {
            get
            {
                return this.SystemAtts[(int)PayloadReceipt.SysAttIdx.ReceiptJson].DataRec?.vString();
            }
            set
            {
                EnsureDataRec((int)SysAttIdx.ReceiptJson);
                this.SystemAtts[(int)PayloadReceipt.SysAttIdx.ReceiptJson].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public double? ReceiptProcessTime
        {
            get
            {
                return this.SystemAtts[(int)PayloadReceipt.SysAttIdx.ReceiptProcessTime].DataRec?.vDouble();
            }
            set
            {
                EnsureDataRec((int)SysAttIdx.ReceiptProcessTime);
                this.SystemAtts[(int)PayloadReceipt.SysAttIdx.ReceiptProcessTime].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public DateTime? LocalClientSubmittedTicks
        {
            get
            {
                return this.SystemAtts[(int)PayloadReceipt.SysAttIdx.LocalClientSubmittedTicks].DataRec?.vDate();
            }
            set
            {
                EnsureDataRec((int)SysAttIdx.LocalClientSubmittedTicks);
                this.SystemAtts[(int)PayloadReceipt.SysAttIdx.LocalClientSubmittedTicks].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string LocalClientUniqueActionId
        {
            get
            {
                return this.SystemAtts[(int)PayloadReceipt.SysAttIdx.LocalClientUniqueActionId].DataRec?.vString();
            }
            set
            {
                EnsureDataRec((int)SysAttIdx.LocalClientUniqueActionId);
                this.SystemAtts[(int)PayloadReceipt.SysAttIdx.LocalClientUniqueActionId].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public double? JobActivitiesSaved
        {
            get
            {
                return this.SystemAtts[(int)PayloadReceipt.SysAttIdx.JobActivitiesSaved].DataRec?.vDouble();
            }
            set
            {
                EnsureDataRec((int)SysAttIdx.JobActivitiesSaved);
                this.SystemAtts[(int)PayloadReceipt.SysAttIdx.JobActivitiesSaved].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string JobNotSavedActivityIds
        {
            get
            {
                return this.SystemAtts[(int)PayloadReceipt.SysAttIdx.JobNotSavedActivityIds].DataRec?.vString();
            }
            set
            {
                EnsureDataRec((int)SysAttIdx.JobNotSavedActivityIds);
                this.SystemAtts[(int)PayloadReceipt.SysAttIdx.JobNotSavedActivityIds].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string JobMessage
        {
            get
            {
                return this.SystemAtts[(int)PayloadReceipt.SysAttIdx.JobMessage].DataRec?.vString();
            }
            set
            {
                EnsureDataRec((int)SysAttIdx.JobMessage);
                this.SystemAtts[(int)PayloadReceipt.SysAttIdx.JobMessage].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public DateTime? JobStartedTicks
        {
            get
            {
                return this.SystemAtts[(int)PayloadReceipt.SysAttIdx.JobStartedTicks].DataRec?.vDate();
            }
            set
            {
                EnsureDataRec((int)SysAttIdx.JobStartedTicks);
                this.SystemAtts[(int)PayloadReceipt.SysAttIdx.JobStartedTicks].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public DateTime? JobFinishedTicks
        {
            get
            {
                return this.SystemAtts[(int)PayloadReceipt.SysAttIdx.JobFinishedTicks].DataRec?.vDate();
            }
            set
            {
                EnsureDataRec((int)SysAttIdx.JobFinishedTicks);
                this.SystemAtts[(int)PayloadReceipt.SysAttIdx.JobFinishedTicks].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public double? JobUserTelbevexId
        {
            get
            {
                return this.SystemAtts[(int)PayloadReceipt.SysAttIdx.JobUserTelbevexId].DataRec?.vDouble();
            }
            set
            {
                EnsureDataRec((int)SysAttIdx.JobUserTelbevexId);
                this.SystemAtts[(int)PayloadReceipt.SysAttIdx.JobUserTelbevexId].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string JobSavedActivityIds
        {
            get
            {
                return this.SystemAtts[(int)PayloadReceipt.SysAttIdx.JobSavedActivityIds].DataRec?.vString();
            }
            set
            {
                EnsureDataRec((int)SysAttIdx.JobSavedActivityIds);
                this.SystemAtts[(int)PayloadReceipt.SysAttIdx.JobSavedActivityIds].DataRec.v = value;
            }
        }

        /// <summary>
        /// Builds the list once, on the first read while _SystemAtts is null. The Add order is what
        /// SysAttIdx relies on, so inserting an entry anywhere but the end moves every later index.
        /// Each entry gets this type's A as B, a data type in C, a label in D and Category.System
        /// in E.
        /// </summary>
        public override List<DataAtt> SystemAtts
        {
            get
            {
                if (_SystemAtts == null)
                {
                    _SystemAtts = new List<DataAtt>();
                    _SystemAtts.Add(new DataAtt() { id = 1561, B = (int)A, C = DataAtt.DataTypes.Date, D = "ReceivedDateTimeTicks", E = DataAtt.Category.System }); // receive_time
                    _SystemAtts.Add(new DataAtt() { id = 1562, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "ReceivedViaMethod", E = DataAtt.Category.System }); // server_method, return_code
                    _SystemAtts.Add(new DataAtt() { id = 1563, B = (int)A, C = DataAtt.DataTypes.String, D = "ReceivedJson", E = DataAtt.Category.System }); // json
                    _SystemAtts.Add(new DataAtt() { id = 1564, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "ReceivedChangeSetCount", E = DataAtt.Category.System }); // change_set_count
                    _SystemAtts.Add(new DataAtt() { id = 1565, B = (int)A, C = DataAtt.DataTypes.String, D = "ReceiptJson", E = DataAtt.Category.System }); // response_data
                    _SystemAtts.Add(new DataAtt() { id = 1566, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "ReceiptProcessTime", E = DataAtt.Category.System }); // receipt_process_time

                    _SystemAtts.Add(new DataAtt() { id = 1567, B = (int)A, C = DataAtt.DataTypes.Date, D = "LocalClientSubmittedTicks", E = DataAtt.Category.System }); // submit_date
                    _SystemAtts.Add(new DataAtt() { id = 1568, B = (int)A, C = DataAtt.DataTypes.String, D = "LocalClientUniqueActionId", E = DataAtt.Category.System }); // submit_serial

                    _SystemAtts.Add(new DataAtt() { id = 1569, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "JobActivitiesSaved", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1570, B = (int)A, C = DataAtt.DataTypes.String, D = "JobNotSavedActivityIds", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1571, B = (int)A, C = DataAtt.DataTypes.String, D = "JobMessage", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1572, B = (int)A, C = DataAtt.DataTypes.Date, D = "JobStartedTicks", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1573, B = (int)A, C = DataAtt.DataTypes.Date, D = "JobFinishedTicks", E = DataAtt.Category.System });

                    _SystemAtts.Add(new DataAtt() { id = 1574, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "JobUserTelbevexId", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1575, B = (int)A, C = DataAtt.DataTypes.String, D = "JobSavedActivityIds", E = DataAtt.Category.System });
                }
                return _SystemAtts;
            }
        }

        public PayloadReceipt()
        {
        }
    }

    /// <summary>
    /// Carries two plain ids beside one date attribute. DueDate has no setter here, so a value only
    /// arrives through a record already in SystemAtts.
    /// </summary>
    public class ProjectPlan : Obj
    {
        public enum SysAttIdx
        {
            DueDate = 0
        }

        public int activity_id { get; set; }

        public int parent_id { get; set; }



        public DateTime? DueDate
        {
            get
            {
                // Null when no record exists; ToString turns that into fixed text.
                return SystemAtts[(int)SysAttIdx.DueDate].DataRec?.vDate();
            }
        }

        /// <summary>
        /// Returns "No due date" without a record; otherwise it returns ToLongDateString, whose
        /// wording and order follow the current culture.
        /// </summary>
        public override string ToString()
        {
            if(!DueDate.HasValue)
            {
                return "No due date";
            }
            return DueDate.Value.ToLongDateString();
        }

        public override ObjTypes A
        {
            get
            {
                return ObjTypes.ProjectPlan;
            }
        }

        public override List<DataAtt> SystemAtts
        {
            get
            {
                if (_SystemAtts == null)
                {
                    _SystemAtts = new List<DataAtt>();
                    // The single entry, at position 0 as SysAttIdx.DueDate expects. Its label is
                    // "Due Date", not the property name.
                    _SystemAtts.Add(new DataAtt() { id = 1441, B = (int)A, C = DataAtt.DataTypes.Date, D = "Due Date", E = DataAtt.Category.System });
                }
                return _SystemAtts;
            }
        }
    }

    /// <summary>
    /// Keeps two enums for one attribute: SysAttId holds the id written into the builder, and
    /// SysAttIdx holds the list position the getter reads.
    /// </summary>
    public class RelActivityInstanceUserCategoryExtended : Obj
    {
        public enum SysAttId
        {
            CategoryTag = 1541
        }

        public enum SysAttIdx
        {
            CategoryTag = 0
        }

        public string CategoryTag
        {
            get
            {
                // Falls back to string.Empty when the record is missing, unlike sibling getters
                // that return null. The ?. after the indexer covers a null entry but not a list
                // with no entries.
                return  SystemAtts[(int)SysAttIdx.CategoryTag]?.DataRec?.vString() ?? string.Empty;
            }
        }
        
        public override ObjTypes A
        {
            get
            {
                return ObjTypes.RelActivityInstanceUserCategoryExtended;
            }
        }

        public override List<DataAtt> SystemAtts
        {
            get
            {
                if (_SystemAtts == null)
                {
                    _SystemAtts = new List<DataAtt>();
                    _SystemAtts.Add(new DataAtt() { id = (int)SysAttId.CategoryTag, B = (int)A, C = DataAtt.DataTypes.String, D = "Category Tag", E = DataAtt.Category.System });
                }
                return _SystemAtts;
            }
        }
    }

    /// <summary>
    /// Names differ across layers for the second attribute: position 1 is SysAttIdx.Category, its
    /// id comes from SysAttId.CategoryTag, and the stored label is "Category".
    /// </summary>
    public class RelParentUserExtended : Obj
    {
        public enum SysAttId
        {
            BitwiseEmailFlags = 1521,
            CategoryTag = 1522
        }

        public enum SysAttIdx
        {
            BitwiseEmailFlags = 0,
            Category = 1,
        }

        public override ObjTypes A
        {
            get
            {
                return ObjTypes.RelParentUserExtended;
            }
        }

        /// <summary>
        /// Flags are held as a double, and C# has no bitwise operators on double, so callers must
        /// cast first, for example 5.0 to 5, before masking.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public double? BitwiseEmailFlags
        {
            get
            {
                return SystemAtts[(int)SysAttIdx.BitwiseEmailFlags].DataRec?.vDouble();
            }
            set
            {
                EnsureDataRec((int)SysAttIdx.BitwiseEmailFlags);
                SystemAtts[(int)SysAttIdx.BitwiseEmailFlags].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string Category
        {
            get
            {
                return SystemAtts[(int)SysAttIdx.Category].DataRec?.vString();
            }
            set
            {
                EnsureDataRec((int)SysAttIdx.Category);
                SystemAtts[(int)SysAttIdx.Category].DataRec.v = value;
            }
        }

        public override List<DataAtt> SystemAtts
        {
            get
            {
                if(_SystemAtts == null)
                {
                    _SystemAtts = new List<DataAtt>();
                    _SystemAtts.Add(new DataAtt() { id = (int)SysAttId.BitwiseEmailFlags, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "BitwiseEmailFlags", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = (int)SysAttId.CategoryTag, B = (int)A, C = DataAtt.DataTypes.String, D = "Category", E = DataAtt.Category.System });
                }
                return _SystemAtts;
            }
        }
    }

    /// <summary>
    /// Read-only view of five attributes plus two plain ids. String getters return "" and numeric
    /// getters return null when no record exists; only ActualHours checks the list length first.
    /// </summary>
    public class ResourceAssignment : Obj
    {
        public override ObjTypes A
        {
            get
            {
                return ObjTypes.ResourceAssignment;
            }
        }

        public int ruleset_id { get; set; }

        public int resourceRole_id { get; set; }

        public enum SysAttIdx
        {
            EstimatedHoursPerUnit = 0,
            EstimatingUnitLabel = 1,
            EstimatingFormula = 2,
            EstimatedHours = 3,
            ActualHours = 4
        }

        [Newtonsoft.Json.JsonIgnore]
        public double? EstimatedHoursPerUnit
        {
            get
            {
                var rec = SystemAtts[(int)SysAttIdx.EstimatedHoursPerUnit].DataRec;
                return rec?.vDouble();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string EstimatingUnitLabel
        {
            get
            {
                var rec = SystemAtts[(int)SysAttIdx.EstimatingUnitLabel].DataRec;
                // Empty string rather than null, so callers can put the label into text without a
                // null check.
                if (rec == null) return "";
                return rec.vString();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string EstimatingFormula
        {
            get
            {
                var rec = SystemAtts[(int)SysAttIdx.EstimatingFormula].DataRec;
                if (rec == null) return "";
                return rec.vString();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public double? EstimatedHours
        {
            get
            {
                var rec = SystemAtts[(int)SysAttIdx.EstimatedHours].DataRec;
                return rec?.vDouble();
            }
        }

        /// <summary>
        /// Public id of the fifth entry; the builder reuses this constant, so the constant and the
        /// list always agree.
        /// </summary>
        public const int ActualHoursAttId = 1845;

        [Newtonsoft.Json.JsonIgnore]
        public double? ActualHours
        {
            get
            {
                int index = (int)SysAttIdx.ActualHours;
                // Length guard: a list of four entries, whether assigned through the base setter
                // or pruned by CleanBeforeJson, gives Count 4 <= 4 and returns null instead of
                // throwing.
                if (SystemAtts == null || SystemAtts.Count <= index) return null;

                var rec = SystemAtts[index].DataRec;
                return rec?.vDouble();
            }
        }



        /// <summary>
        /// Five entries in SysAttIdx order. Ids 1841 to 1844 are literals, while the fifth comes
        /// from ActualHoursAttId.
        /// </summary>
        public override List<DataAtt> SystemAtts
        {
            get
            {
                if (_SystemAtts == null)
                {
                    _SystemAtts = new List<DataAtt>();

                    _SystemAtts.Add(new DataAtt()
                    {
                        id = 1841,
                        B = (int)A,
                        C = DataAtt.DataTypes.Numeric,
                        D = "Estimated Hours per Unit",
                        E = DataAtt.Category.System
                    });

                    _SystemAtts.Add(new DataAtt()
                    {
                        id = 1842,
                        B = (int)A,
                        C = DataAtt.DataTypes.String,
                        D = "Estimating Unit",
                        E = DataAtt.Category.System
                    });

                    _SystemAtts.Add(new DataAtt()
                    {
                        id = 1843,
                        B = (int)A,
                        C = DataAtt.DataTypes.String,
                        D = "Estimating Formula",
                        E = DataAtt.Category.System
                    });

                    _SystemAtts.Add(new DataAtt()
                    {
                        id = 1844,
                        B = (int)A,
                        C = DataAtt.DataTypes.Numeric,
                        D = "Estimated Hours",
                        E = DataAtt.Category.System
                    });

                    _SystemAtts.Add(new DataAtt()
                    {
                        id = ResourceAssignment.ActualHoursAttId,
                        B = (int)A,
                        C = DataAtt.DataTypes.Numeric,
                        D = "Actual Hours",
                        E = DataAtt.Category.System
                    });
                }
                return _SystemAtts;
            }
        }
    }

    /// <summary>
    /// Two attributes, a message and a date, plus a text form of the date derived on read.
    /// </summary>
    public class UserAccessEvent: Obj
    {
        public enum SysAttIdx
        {
            UserMessage = 0,
            DateLastModified = 1
        }

        public override ObjTypes A
        {
            get
            {
                return ObjTypes.UserAccessEvent;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string UserMessage
        {
            get
            {
                return SystemAtts[(int)SysAttIdx.UserMessage].DataRec?.vString();
            }
            set
            {
                EnsureDataRec((int)SysAttIdx.UserMessage);
                SystemAtts[(int)SysAttIdx.UserMessage].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public DateTime? DateLastModified
        {
            get
            {
                return SystemAtts[(int)SysAttIdx.DateLastModified].DataRec?.vDate();
            }
            set
            {
                EnsureDataRec((int)SysAttIdx.DateLastModified);
                SystemAtts[(int)SysAttIdx.DateLastModified].DataRec.v = value;
            }
        }
        /// <summary>
        /// Not marked JsonIgnore, so serializers that write read-only properties include this text
        /// while DateLastModified stays hidden. It is null without a date record, otherwise
        /// formatted for the current culture.
        /// </summary>
        public string Date
        {
            get
            {
                return DateLastModified?.ToLongDateString();
            }
        }
        public override List<DataAtt> SystemAtts
        {
            get
            {
                if (_SystemAtts == null)
                {
                    _SystemAtts = new List<DataAtt>();
                    _SystemAtts.Add(new DataAtt() { id = 1361, B = (int)A, C = DataAtt.DataTypes.String, D = "UserMessage", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1362, B = (int)A, C = DataAtt.DataTypes.Date, D = "DateLastModified", E = DataAtt.Category.System });
                }
                return _SystemAtts;
            }
        }
        #region ctor
        public UserAccessEvent()
        {
        }
        #endregion
    }

    /// <summary>
    /// All three getters read through GetSystemDataRec, so each returns null rather than throwing
    /// when its position is past the end of the list.
    /// </summary>
    public class ResourceBookingEvent : Obj
    {
        public enum SysAttIdx
        {
            Hours = 0,
            PreviousHours = 1,
            ResourceAssignmentId = 2
        }

        public override ObjTypes A
        {
            get
            {
                return ObjTypes.ResourceBookingEvent;
            }
        }

        /// <summary>
        /// Public ids for the three entries, used by the builder so ids and constants stay aligned;
        /// positions still come from SysAttIdx.
        /// </summary>
        public const int HoursAttId = 1921;
        public const int PreviousHoursAttId = 1922;
        public const int ResourceAssignmentIdAttId = 1923;

        [Newtonsoft.Json.JsonIgnore]
        public double? Hours
        {
            get { return GetSystemDataRec((int)SysAttIdx.Hours)?.vDouble(); }
        }

        [Newtonsoft.Json.JsonIgnore]
        public double? PreviousHours
        {
            get { return GetSystemDataRec((int)SysAttIdx.PreviousHours)?.vDouble(); }
        }

        [Newtonsoft.Json.JsonIgnore]
        public int? ResourceAssignmentId
        {
            get
            {
                // Stored as a number; the cast drops any fraction, so 42.7 becomes 42, and a
                // missing record yields null.
                double? rid = GetSystemDataRec((int)SysAttIdx.ResourceAssignmentId)?.vDouble();
                return rid.HasValue ? (int)rid.Value : (int?)null;
            }
        }

        public override List<DataAtt> SystemAtts
        {
            get
            {
                if (_SystemAtts == null)
                {
                    _SystemAtts = new List<DataAtt>();
                    _SystemAtts.Add(new DataAtt()
                    {
                        id = HoursAttId,
                        B = (int)A,
                        C = DataAtt.DataTypes.Numeric,
                        D = "Hours",
                        E = DataAtt.Category.System
                    });

                    _SystemAtts.Add(new DataAtt()
                    {
                        id = PreviousHoursAttId,
                        B = (int)A,
                        C = DataAtt.DataTypes.Numeric,
                        D = "Previous Hours",
                        E = DataAtt.Category.System
                    });

                    _SystemAtts.Add(new DataAtt()
                    {
                        id = ResourceAssignmentIdAttId,
                        B = (int)A,
                        C = DataAtt.DataTypes.Numeric,
                        D = "Resource Assignment",
                        E = DataAtt.Category.System
                    });
                }
                return _SystemAtts;
            }
        }
    }

    /// <summary>
    /// Unlike its siblings, finds attributes by id through FindAtt rather than by position, so its
    /// getters keep working when entries are removed or a differently ordered list is assigned.
    /// </summary>
    public class ResourceRole : Obj
    {
        public enum SysAttIdx
        {
            Rate = 0,
            UnitOfMeasure = 1
        }

        public override ObjTypes A
        {
            get
            {
                return ObjTypes.ResourceRole;
            }
        }

        public const int RateAttId = 1821;
        public const int UnitOfMeasureAttId = 1822;

        [Newtonsoft.Json.JsonIgnore]
        public double? Rate
        {
            get
            {
                DataRec d = FindAtt(RateAttId)?.DataRec;
                return d?.vDouble();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string UnitOfMeasure
        {
            get
            {
                DataRec d = FindAtt(UnitOfMeasureAttId)?.DataRec;
                if (d != null) return d.vString();
                // Empty string instead of null when there is no record, matching the string
                // getters of ResourceAssignment.
                return "";
            }
        }

        /// <summary>
        /// Linear scan that returns the first entry with a matching id and skips null entries. If
        /// two entries share an id, the later one is never returned; an absent id gives null.
        /// </summary>
        private DataAtt FindAtt(int attId)
        {
            List<DataAtt> atts = this.SystemAtts;
            if (atts == null) return null;

            foreach (DataAtt a in atts)
            {
                if (a != null && a.id == attId) return a;
            }
            return null;
        }

        public override List<DataAtt> SystemAtts
        {
            get
            {
                if (_SystemAtts == null)
                {
                    _SystemAtts = new List<DataAtt>();

                    _SystemAtts.Add(new DataAtt()
                    {
                        id = RateAttId,
                        B = (int)A,
                        C = DataAtt.DataTypes.Numeric,
                        D = "Rate (per hour)",
                        E = DataAtt.Category.System
                    });

                    _SystemAtts.Add(new DataAtt()
                    {
                        id = UnitOfMeasureAttId,
                        B = (int)A,
                        C = DataAtt.DataTypes.String,
                        D = "Unit of Measure",
                        E = DataAtt.Category.System
                    });
                }
                return _SystemAtts;
            }
        }       
        
        public override AppIcon GetIcon()
        {
            return AppIcon.TeamInternal;
        }
    }

    /// <summary>
    /// One string attribute, Abbreviation, at position 0 with id 1181; it differs from Client only
    /// in that id and its icon.
    /// </summary>
    public class Asset : Obj
    {
        public override AppIcon GetIcon()
        {
            return AppIcon.Asset;
        }

        public enum SysAttIdx
        {
            Abbreviation = 0
        }

        public override ObjTypes A
        {
            get
            {
                return ObjTypes.Asset;
            }
        }

        // Abbreviation string
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string Abbreviation
        {
            get
            {
                return SystemAtts[(int)SysAttIdx.Abbreviation].DataRec?.vString();
            }
            set
            {
                EnsureDataRec((int)SysAttIdx.Abbreviation);
                SystemAtts[(int)SysAttIdx.Abbreviation].DataRec.v = value;
            }
        }

        public override List<DataAtt> SystemAtts
        {
            get
            {
                if (_SystemAtts == null)
                {
                    _SystemAtts = new List<DataAtt>();
                    _SystemAtts.Add(new DataAtt() { id = 1181, B = (int)A, C = DataAtt.DataTypes.String, D = "Abbreviation", E = DataAtt.Category.System });
                }
                return _SystemAtts;
            }
        }
    }

    /// <summary>
    /// One string attribute, Abbreviation, at position 0 with id 1161; the setter creates the
    /// record on first write through EnsureDataRec.
    /// </summary>
    public class Client : Obj
    {
        public override AppIcon GetIcon()
        {
            return AppIcon.Client;
        }

        
        public enum SysAttIdx
        {
            Abbreviation = 0
        }

        public override ObjTypes A
        {
            get
            {
                return ObjTypes.Client;
            }
        }

        // Abbreviation string
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string Abbreviation
        {
            get
            {
                return SystemAtts[(int)SysAttIdx.Abbreviation].DataRec?.vString();
            }
            set
            {
                EnsureDataRec((int)SysAttIdx.Abbreviation);
                SystemAtts[(int)SysAttIdx.Abbreviation].DataRec.v = value;
            }
        }

        public override List<DataAtt> SystemAtts
        {
            get
            {
                if (_SystemAtts == null)
                {
                    _SystemAtts = new List<DataAtt>();
                    _SystemAtts.Add(new DataAtt() { id = 1161, B = (int)A, C = DataAtt.DataTypes.String, D = "Abbreviation", E = DataAtt.Category.System });
                }
                return _SystemAtts;
            }
        }
    }    

    /// <summary>
    /// Four string attributes exposed as raw DataRec objects rather than converted strings, so
    /// callers get null when a record is absent and must read the value from the record themselves.
    /// </summary>
    public class DbConnInfo: Obj
    {
        /// <summary>
        /// Each accessor indexes by position with no length check, so it throws on a list shorter
        /// than four entries.
        /// </summary>
        public DataRec ServerInternet { get { return SystemAtts[(int)SysAttIdx.ServerInternet].DataRec; } }
        public DataRec Database { get { return SystemAtts[(int)SysAttIdx.Database].DataRec; } }
        public DataRec User { get { return SystemAtts[(int)SysAttIdx.User].DataRec; } }
        public DataRec Pass { get { return SystemAtts[(int)SysAttIdx.Pass].DataRec; } }

        public override AppIcon GetIcon()
        {
            return AppIcon.Database;
        }

        /// <summary>
        /// Sets every record to null but keeps the four attribute definitions. Afterwards the
        /// accessors above return null, and a later CleanBeforeJson would remove all four entries.
        /// </summary>
        public void Sanitize()
        {
            foreach(DataAtt att in SystemAtts)
            {
                att.DataRec = null;
            }
        }
        #region "Base Settings..."
        /// <summary>
        /// Values are explicit and skip 0 and 2, so casting a stored int can produce a value with
        /// no named member.
        /// </summary>
        public enum Category
        {
            Unknown = -1,
            ActivityExchange = 1,
            DAD_v13 = 3,
            TelbevexMaster = 4,
            DAD_v14 = 5,
            Kedge = 6
        }

        public enum SysAttIdx
        {
            ServerInternet = 0,
            Database = 1,
            User = 2,
            Pass = 3
        }       

        public override ObjTypes A
        {
            get
            {
                return ObjTypes.DbConnInfo;
            }
        }

        /// <summary>
        /// Declares a new B that hides the int B of Obj and converts in both directions over the
        /// same stored number. Which B runs depends on the static type: through an Obj reference
        /// the int is read, through a DbConnInfo reference the enum is read. Any int casts without
        /// checks, so 2 reads back as an unnamed Category value.
        /// </summary>
        public virtual DbConnInfo.Category B
        {
            get
            {
                return (DbConnInfo.Category)base.B;
            }
            set
            {
                base.B = (int)value;
            }
        }

        public override List<DataAtt> SystemAtts
        {
            get
            {
                if (_SystemAtts == null)
                {
                    _SystemAtts = new List<DataAtt>();
                    // Ids 1262 to 1265 in SysAttIdx order, so position 0 is the server and
                    // position 3 is Pass.
                    _SystemAtts.Add(new DataAtt() { id = 1262, B = (int)A, C = DataAtt.DataTypes.String, D = "Server (internet)", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1263, B = (int)A, C = DataAtt.DataTypes.String, D = "Database", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1264, B = (int)A, C = DataAtt.DataTypes.String, D = "User", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1265, B = (int)A, C = DataAtt.DataTypes.String, D = "Pass", E = DataAtt.Category.System });
                   
                }
                return _SystemAtts;
            }
        }
        #endregion
    }
} // END NS
