/*
 * Wraps one DataAtt as a row of a data section, together with a flag telling whether the user may
 * edit its description.
 */
using Telbevex.Base.Objects;

namespace Telbevex.Base.ViewModels.Data
{
    public class DataAttRow_VM : Base_VM
    {
        private bool _isEditable; //Used to tell whether the description is editable by the user
        public DataAtt da { get; set; }

        public bool isEditable
        {
            get
            {
                return this._isEditable;
            }

            set
            {
                this._isEditable = value;
            }
        }

        public DataAttRow_VM(DataAtt da)
        {
            this.da = da;
        }

        /// <summary>
        /// Leaves da null until it is assigned.
        /// </summary>
        public DataAttRow_VM()
        {
        }
    }
}
