/*
 * Defines the root object, whose settings live in seven string system attributes with ids
 * 1141-1147. The list is built once on first access and addressed by position through SysAttIdx.
 * Typed properties read each value through DataRec and write it after EnsureDataRec. Three
 * reserved slots keep MinDesktopVersion_Beta at position 6, and the inherited integer B is exposed
 * as a RootStates value.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Telbevex.Base.Objects
{
    public class Root : Obj
    {
        /// <summary>
        /// Returns ObjTypes.Root for every instance.
        /// </summary>
        public override ObjTypes A
        {
            get { return ObjTypes.Root; }
        }

        /// <summary>
        /// Shadows the inherited int B with a RootStates view over the same storage. The enum cast
        /// does not validate, so a stored 2 reads back as an unnamed RootStates value rather than
        /// failing.
        /// </summary>
        public new virtual RootStates B
        {
            get { return (RootStates)base.B; }
            set { base.B = (int)value; }
        }

        public Root() { }

        /// <summary>
        /// This and the following accessors are excluded from both JSON serializers; each value
        /// lives in the SystemAtts entry at its SysAttIdx position. Getters give null when no
        /// DataRec exists, and setters call EnsureDataRec because they then write through DataRec
        /// unchecked.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string RootVersion
        {
            get { return SystemAtts[(int)SysAttIdx.RootVersion].DataRec?.vString(); }
            set
            {
                EnsureDataRec((int)SysAttIdx.RootVersion);
                SystemAtts[(int)SysAttIdx.RootVersion].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string MinDesktopVersion_Prod
        {
            get { return SystemAtts[(int)SysAttIdx.MinDesktopVersion_Prod].DataRec?.vString(); }
            set
            {
                EnsureDataRec((int)SysAttIdx.MinDesktopVersion_Prod);
                SystemAtts[(int)SysAttIdx.MinDesktopVersion_Prod].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string MinMobileVersion
        {
            get { return SystemAtts[(int)SysAttIdx.MinMobileVersion].DataRec?.vString(); }
            set
            {
                EnsureDataRec((int)SysAttIdx.MinMobileVersion);
                SystemAtts[(int)SysAttIdx.MinMobileVersion].DataRec.v = value;
            }
        }

        /// <summary>
        /// Reserved slot at position 3 (id 1144, labelled "Not used"), kept with 1145 and 1146 so
        /// later positions stay fixed.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string Reserved_1144
        {
            get { return SystemAtts[(int)SysAttIdx.Reserved_1144].DataRec?.vString(); }
            set
            {
                EnsureDataRec((int)SysAttIdx.Reserved_1144);
                SystemAtts[(int)SysAttIdx.Reserved_1144].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string Reserved_1145
        {
            get { return SystemAtts[(int)SysAttIdx.Reserved_1145].DataRec?.vString(); }
            set
            {
                EnsureDataRec((int)SysAttIdx.Reserved_1145);
                SystemAtts[(int)SysAttIdx.Reserved_1145].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string Reserved_1146
        {
            get { return SystemAtts[(int)SysAttIdx.Reserved_1146].DataRec?.vString(); }
            set
            {
                EnsureDataRec((int)SysAttIdx.Reserved_1146);
                SystemAtts[(int)SysAttIdx.Reserved_1146].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string MinDesktopVersion_Beta
        {
            get { return SystemAtts[(int)SysAttIdx.MinDesktopVersion_Beta].DataRec?.vString(); }
            set
            {
                EnsureDataRec((int)SysAttIdx.MinDesktopVersion_Beta);
                SystemAtts[(int)SysAttIdx.MinDesktopVersion_Beta].DataRec.v = value;
            }
        }

        /// <summary>
        /// Built once and cached; the Add order must match SysAttIdx, so position n holds id 1141 +
        /// n, for example MinDesktopVersion_Beta at 6 is 1147.
        /// </summary>
        public override List<DataAtt> SystemAtts
        {
            get
            {
                if (_SystemAtts == null)
                {
                    _SystemAtts = new List<DataAtt>();
                    _SystemAtts.Add(new DataAtt { id = 1141, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "RootVersion", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1142, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "MinDesktopVersion (Prod)", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1143, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "MinMobileVersion", E = DataAtt.Category.System });

                    _SystemAtts.Add(new DataAtt { id = 1144, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "Not used", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1145, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "Not used", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1146, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "Not used", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1147, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "MinDesktopVersion (Beta)", E = DataAtt.Category.System });
                }
                return _SystemAtts;
            }
        }

        /// <summary>
        /// Shares SysAttIdx's numbers for the names it has but leaves 3-5 unnamed;
        /// MinDesktopVersion_Beta is set to 6 explicitly to stay aligned.
        /// </summary>
        public enum AttIdx
        {
            RootVersion = 0,
            MinDesktopVersion_Prod,
            MinMobileVersion,
            MinDesktopVersion_Beta = 6
        }

        public enum SysAttIdx
        {
            //base zero for these guys
            RootVersion = 0,
            MinDesktopVersion_Prod,
            MinMobileVersion,
            Reserved_1144,
            Reserved_1145,
            Reserved_1146,
            MinDesktopVersion_Beta
        }

        /// <summary>
        /// The values B converts to and from; other stored integers still cast without error.
        /// </summary>
        public enum RootStates
        {
            Normal = 0,
            UnderMaintenance = 1,
        }
    }
}
