/*
 * Holds IdD with when it was last changed and by which user name and id, all set at once by the
 * one constructor.
 */
namespace Telbevex.Base.DataResults
{
    public class spGetWhoLastModifiedData_Row
    {
        public int IdD { get; set; }
        public System.DateTime? LastModified { get; set; }
        public string UserName { get; set; }
        public int? UserTelbevexId { get; set; }

        /// <summary>
        /// The userId argument fills UserTelbevexId, and both it and lastModified may be null.
        /// </summary>
        public spGetWhoLastModifiedData_Row(int idD, System.DateTime? lastModified, string userName, int? userId)
        {
            IdD = idD;
            LastModified = lastModified;
            UserName = userName;
            UserTelbevexId = userId;
        }
    }
}
