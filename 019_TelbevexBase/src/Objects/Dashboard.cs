using System;
using System.Collections.Generic;

namespace Telbevex.Base.Objects
{
    /// <summary>
    /// Dashboards are the places that users can create their 'work spaces'
    /// </summary>
    public class Dashboard : Obj
    {
        // Well-known agreement between client and server for which Subject slot holds
        // which well-known value
        public enum SysAttIdx
        {
            /// <summary>
            /// A plain JSON text string. Nothing here parses or validates it.
            /// </summary>
            IncludedActivityStates = 0, // JSON array of Activity.State values, e.g. [1,2]
        }

        public override List<DataAtt> SystemAtts
        {
            get
            {
                if (_SystemAtts == null)
                {
                    _SystemAtts = new List<DataAtt>();

                    // Id 1481 is the persisted attribute id; position 0 must match SysAttIdx.
                    _SystemAtts.Add(new DataAtt { id = 1481, B = (int)A, C = DataAtt.DataTypes.String, D = "IncludedActivityStates", E = DataAtt.Category.System });
                }
                return _SystemAtts;
            }
        }

        public override ObjTypes A => ObjTypes.Dashboard;

        #region Json-mapped properties
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string IncludedActivityStates
        {
            get => SystemAtts[(int)SysAttIdx.IncludedActivityStates].DataRec?.vString();
            // Slot 0 must match SysAttIdx.IncludedActivityStates.
            set { EnsureDataRec(0); SystemAtts[(int)SysAttIdx.IncludedActivityStates].DataRec.v = value; }
        }
        #endregion
    }
}
