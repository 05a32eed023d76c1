/*
 * Gives LinkNode objects their type tag and reads B as a LinkNodePattern. It lazily builds five
 * cached system attributes: a Boolean gate flag, numeric canvas X and Y, a long description string
 * and a numeric weight factor.
 */
using System;
using System.Collections.Generic;

namespace Telbevex.Base.Objects
{
    public class LinkNode : Obj
    {
        public override ObjTypes A
        {
            get { return ObjTypes.LinkNode; }
        }

        // B field = LinkNodePattern enum.
        public virtual LinkNodePattern B
        {
            // Casts the base integer directly, so values without a LinkNodePattern member pass
            // through unchanged.
            get
            {
                return (LinkNodePattern)base.B;
            }
            set
            {
                base.B = (int)value;
            }
        }

        // Indices into SystemAtts.
        public enum SysAttIdx
        {
            /// <summary>
            /// Values are list positions in SystemAtts, in the same order as the initializer; the
            /// ids run from 1861 to 1865.
            /// </summary>
            IsGate = 0,
            CanvasX = 1,
            CanvasY = 2,
            LongDescription = 3,
            WeightFactor = 4,
        }

        //----------------------------------------------------------------
        // Properties
        //----------------------------------------------------------------
        public override List<DataAtt> SystemAtts
        {
            get
            {
                // The list is built on first access and reused; changing the initializer order
                // requires changing SysAttIdx to match.
                if (_SystemAtts == null)
                {
                    _SystemAtts = new List<DataAtt>()
                    {
                        new DataAtt() { id = 1861, B = (int)A, C = DataAtt.DataTypes.Boolean, D = "Is Gate", E = DataAtt.Category.System },
                        new DataAtt() { id = 1862, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "Canvas X", E = DataAtt.Category.System },
                        new DataAtt() { id = 1863, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "Canvas Y", E = DataAtt.Category.System },
                        new DataAtt() { id = 1864, B = (int)A, C = DataAtt.DataTypes.String, D = "Long Description", E = DataAtt.Category.System },
                        new DataAtt() { id = 1865, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "Weight Factor", E = DataAtt.Category.System },
                    };
                }

                return _SystemAtts;
            }
        }
    }
}
