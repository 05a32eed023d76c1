namespace Telbevex.Base.Objects
{
    public class Folder : Obj
    {
        // B holds one of these integers representing the administrative meaning 
        // for this folder. ProjectFramework uses this to find well-known folder 
        // containers so that code doesn't need to walk tree structures or test 
        // D, the string name, which can be changed by the end user.
        public enum Category
        {
            WBS = 15,
            ProjectControl_ActivityRuleset = 9,
            ProjectControl_Attribute = 19,
            ProjectControl_ResourceRole = 17,
            ProjectControl_WorkPackageType = 16,
            ProjectControl_Scopes = 11,
            TeamLead_Scopes = 12,
            ProjectControl_Reports = 13,
            ProjectControl_NetworkMap = 18,
            TeamLead_Reports = 14,
        }

        //----------------------------------------------------------------
        // Returns the Icon used for Folders
        //----------------------------------------------------------------
        public override AppIcon GetIcon()
        {
            return AppIcon.Folder;
        }

        public override ObjTypes A
        {
            get { return ObjTypes.Folder; }
        }

        public virtual Category B
        {
            get
            {
                return (Category)base.B;
            }
            set
            {
                base.B = (int)value;
            }
        }
    }
}
