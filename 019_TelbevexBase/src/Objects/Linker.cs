/*
 * Gives Linker objects their type tag, exposes base B as a NetworkEdgeType and base C as LagDays,
 * and lazily builds one cached system attribute that holds a long description.
 */
using System;
using System.Collections.Generic;

namespace Telbevex.Base.Objects
{
    public class Linker : Obj
    {
        public override ObjTypes A
        {
            get { return ObjTypes.Linker; }
        }

        // B field = NetworkEdgeType enum (integer): the role of a link.
        // C field = lag in days.
        public virtual NetworkEdgeType B
        {
            get
            {
                return (NetworkEdgeType)base.B;
            }
            set
            {
                base.B = (int)value;
            }
        }

        public int LagDays
        {
            // Reads and writes base C directly with no range check, so any integer, including a
            // negative one, is kept.
            get { return base.C; }
            set { base.C = value; }
        }

        public override List<DataAtt> SystemAtts
        {
            get
            {
                if (_SystemAtts == null)
                {
                    _SystemAtts = new List<DataAtt>()
                    {
                        new DataAtt() { id = 1881, B = (int)A, C = DataAtt.DataTypes.String, D = "Long Description", E = DataAtt.Category.System },
                    };
                }

                return _SystemAtts;
            }
        }

        public enum SysAttIdx
        {
            /// <summary>
            /// Position 0 matches the single entry, id 1881.
            /// </summary>
            LongDescription = 0,
        }
    }
}
