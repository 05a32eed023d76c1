/*
 * Builds the desktop activity-details view model for one activity id on the shared base, passing
 * it the global tools, session and notification services. The constructor also creates the
 * status-and-data and external-summary child view models from that same set of services. Only
 * alerts_vm raises a change notice when it is replaced; the other two are assigned once here and
 * bind as plain properties.
 */
using Telbevex.Desktop.Interop;
using Telbevex.UI.Core.ActivityDetails;

namespace Telbevex.Desktop.ActivityDetails
{
	public class ActivityDetails_VM : ActivityDetailsViewModel
	{
		AlertsViewModel _alerts_vm;
		public AlertsViewModel alerts_vm 
		{
			get { return _alerts_vm; }
			set { _alerts_vm = value; OnPropertyChanged(nameof(alerts_vm)); }
		}

		public DataRowsAndActivityStatus_VM status_and_data_vm { get; set; }

		public Telbevex.UI.Core.ActivityDetails.External.ObjectSummary_VM external_vm { get; set; }

		public ActivityDetails_VM(int activity_id) : base(activity_id, GeneralContext.Tools, CoreServices.Session, CoreServices.Notifications)
		{
			status_and_data_vm = new DataRowsAndActivityStatus_VM(Tools.AE, Tools.Telbevex, CoreServices.Files, CoreServices.Session, CoreServices.Dialogs, CoreServices.Notifications, CoreServices.Navigator, CoreServices.Settings);

			external_vm = new Telbevex.UI.Core.ActivityDetails.External.ObjectSummary_VM(GeneralContext.Tools, CoreServices.Files, CoreServices.Session, CoreServices.Navigator, CoreServices.Attachments);
		}
	}
}
