using Telbevex.Base.Objects;

namespace Telbevex.Base
{
	/// <summary>
	/// Tracing switches per area. All are off until set, since the constructor sets nothing.
	/// </summary>
	public class DebugConstants
	{

		/// <summary>
		/// Authentication - no app scoped tracing as of yet
		/// </summary>
		public bool Authentication { get; set; }

		/// <summary>
		/// Desktop - GridLayout
		/// </summary>
		public bool Desktop_GridLayout { get; set; }

		/// <summary>
		/// Desktop - Tempt Table Update/Down TL Actions
		/// </summary>
		public bool Desktop_TempTableUpDown { get; set; }

		/// <summary>
		/// Mobile - Activity Details View
		/// </summary>
		public bool Mobile_ActivityDetails { get; set; }

		/// <summary>
		/// Mobile - Adhocs and post-update UI refreshing
		/// </summary>
		public bool Mobile_Adhocs { get; set; }

		/// <summary>
		/// Mobile - Blobs and Files
		/// </summary>
		public bool Mobile_Blobs { get; set; }

		/// <summary>
		/// Mobile - Browse Pivot
		/// </summary>
		public bool Mobile_BrowsePivot { get; set; }

		/// <summary>
		/// Mobile - Dashboard
		/// </summary>
		public bool Mobile_Dashboard { get; set; }

		/// <summary>
		/// Mobile - Data Atts and their renderer and refresh list
		/// </summary>
		public bool Mobile_DataAtt { get; set; }

		/// <summary>
		/// Mobile - Download Activities
		/// </summary>
		public bool Mobile_DownloadActivities { get; set; }

		/// <summary>
		/// Mobile - (Socket) Update Events
		/// </summary>
		public bool Mobile_UserDrivenEvents { get; set; }

		/// <summary>
		/// Mobile - Search
		/// </summary>
		public bool Mobile_Search { get; set; }

		/// <summary>
		/// Mobile - Select Team Context on Team Activity
		/// </summary>
		public bool Mobile_SelectTeam { get; set; }

		/// <summary>
		/// Mobile - Sqlite
		/// </summary>
		public bool Mobile_SQLite { get; set; }

		/// <summary>
		/// Mobile - File Upload and Download
		/// </summary>
		public bool Mobile_Uploads { get; set; }

		public DebugConstants()
		{
		}
	}
}
