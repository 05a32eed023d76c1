/*
 * Describes an attribute set object: A reports ObjTypes.AttributeSet, the icon is the folder icon,
 * and SystemAtts lazily builds and caches a single String description attribute tagged with this
 * type.
 */
using System;
using System.Collections.Generic;

namespace Telbevex.Base.Objects
{
    public class AttributeSet : Obj
    {
        /// <summary>
        /// Description = 0 is the list index of the only entry SystemAtts creates.
        /// </summary>
        public enum SysAttIdx
        {
            Description = 0
        };

        public override ObjTypes A
        {
            get { return ObjTypes.AttributeSet; }
        }

        public override List<DataAtt> SystemAtts
        {
            get
            {
                if (_SystemAtts == null)
                {
                    _SystemAtts = new List<DataAtt>()
                    {
                        new DataAtt() { id = 1941, B = (int)A, C = DataAtt.DataTypes.String, D = "Description", E = DataAtt.Category.System },
                    };
                }

                return _SystemAtts;
            }
        }

        public override AppIcon GetIcon()
        {
            return AppIcon.Folder;
        }
    }
}
