using Newtonsoft.Json;

namespace Telbevex.Base.Objects
{
    /// <summary>
    /// Contains all results of a pre-programmed and formatted output (report or excel) from the system.
    /// Super = ReportType
    /// </summary>
    public class FormattedOutput : Obj
    {
        #region SuperSetting/subtyping
        /// <summary>
        /// Stored in base B. Values are persisted numbers, so add new ones only.
        /// </summary>
        public enum ReportType
        {
            None = 0,
            Spreadsheet, //1
        }


        /// <summary>
        /// Stored in base C, under the same rule as ReportType.
        /// </summary>
        public enum OutputType
        {
            None = 0,
            Excel,       //1
        }
        #endregion

        public override ObjTypes A => ObjTypes.FormattedOutput;

        // Supersetting/Subtyping
        public virtual new ReportType B
        {
            get => (ReportType)base.B;
            set => base.B = (int)value;
        }
        public virtual new OutputType C
        {
            get => (OutputType)base.C;
            set => base.C = (int)value;
        }
    }
}
