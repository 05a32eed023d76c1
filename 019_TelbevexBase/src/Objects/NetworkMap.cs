/*
 * Gives NetworkMap objects their type tag, exposes base B as a NetworkMapKind, and lazily builds
 * two cached system attributes: a Boolean active flag and a long description string.
 */
using System;
using System.Collections.Generic;

namespace Telbevex.Base.Objects
{
    public class NetworkMap : Obj
    {
        public override ObjTypes A
        {
            get { return ObjTypes.NetworkMap; }
        }

        public virtual NetworkMapKind B
        {
            get
            {
                return (NetworkMapKind)base.B;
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
                    // The order must match SysAttIdx: the active flag at 0 (id 1901) and the long
                    // description at 1 (id 1902).
                    _SystemAtts = new List<DataAtt>()
                    {
                        new DataAtt() { id = 1901, B = (int)A, C = DataAtt.DataTypes.Boolean, D = "Is Active", E = DataAtt.Category.System },
                        new DataAtt() { id = 1902, B = (int)A, C = DataAtt.DataTypes.String, D = "Long Description", E = DataAtt.Category.System },
                    };
                }

                return _SystemAtts;
            }
        }

        public enum SysAttIdx
        {
            IsActive = 0,
            LongDescription = 1,
        }
    }
}
