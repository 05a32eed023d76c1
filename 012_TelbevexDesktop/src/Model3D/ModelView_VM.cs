/*
 * Holds the status text, error flag and web-or-message switch that the 3D model view binds to, and
 * updates them as navigation results, host failures and page markers arrive. OnPageMarker records
 * every marker in _last and maps it to a status, returning true once the page has nothing more to
 * report. GiveUp replays that last marker with givingUp set, so unfinished states become final.
 * OnHostFailed is the only place that hides the web view in favour of Message.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base.Business;
using Telbevex.Desktop.MainInterface;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.Model3D
{
    /// <summary>
    /// What the model page is showing right now. The markers decide between the page and its
    /// states; nothing here knows HTML.
    /// </summary>
    public class ModelView_VM : Base_VM
    {
        //#################### attributes #####################################################

        private string _statusText;
        private bool _isError;
        private bool _isWebVisible = true;
        private string _message = string.Empty;
        /// <summary>
        /// Starts as Absent, so a successful navigation before any marker shows the loading status,
        /// and GiveUp before any marker reports that the model did not appear.
        /// </summary>
        private ModelPageMarker _last = ModelPageMarker.Absent;

        //#################### constructors ###################################################

        /// <param name="masterProjectId">
        /// Only recorded on the view model. The page gets its data from the feed, which knows the
        /// project; this is what tells the log which project a screen was about.
        /// </param>
        public ModelView_VM(int masterProjectId, string projectName)
        {
            MasterProjectId = masterProjectId;
            // A blank or whitespace name falls back to the id, so 42 with an empty name becomes
            // "Project 42"; other names are trimmed.
            ProjectName = string.IsNullOrWhiteSpace(projectName) ? "Project " + masterProjectId : projectName.Trim();
            _statusText = "Opening the model…";
        }

        public static ModelView_VM NoProject()
        {
            // Id 0 never matches a shown project, because the control only shows projects whose id
            // is above zero.
            return new ModelView_VM(0, "No project is open") { StatusText = "Open a project to see its 3D model" };
        }

        public int MasterProjectId { get; }
        public string ProjectName { get; }

        /// <summary>Where WebView2 keeps its profile and its cache.</summary>
        public static string UserDataFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                         "ActivityExchange", "WebView2");

        /// <summary>
        /// The control looks for model.html here before starting WebView2, so missing files are
        /// reported separately from a missing runtime.
        /// </summary>
        public static string WebFolder => Path.Combine(AppContext.BaseDirectory, "Model3D", "web");

        //#################### properties #####################################################

        public string StatusText
        {
            get { return _statusText; }
            private set { _statusText = value; RaisePropertyChanged(); }
        }

        public bool IsError
        {
            get { return _isError; }
            private set { _isError = value; RaisePropertyChanged(); }
        }

        public bool IsWebVisible
        {
            get { return _isWebVisible; }
            private set
            {
                _isWebVisible = value;
                RaisePropertyChanged();
                // IsMessageVisible is derived from IsWebVisible, so its change must be raised here
                // or its bindings would keep the old value.
                RaisePropertyChanged(nameof(IsMessageVisible));
            }
        }

        public bool IsMessageVisible => !IsWebVisible;

        public string Message
        {
            get { return _message; }
            private set { _message = value; RaisePropertyChanged(); }
        }

        //#################### updates from the markers ######################################

        public void OnNavigated(bool isSuccess, string webErrorStatus)
        {
            if (isSuccess)
            {
                // Once a marker has arrived, a later successful navigation leaves that marker's
                // status in place.
                if (!_last.Present)
                {
                    IsError = false;
                    StatusText = "Loading the model…";
                }
                return;
            }

            // A failed navigation sets the error whatever markers came before, and _last is left
            // as it was.
            IsError = true;
            StatusText = "The page did not load (" + webErrorStatus + ")";
        }

        /// <summary>The viewer could not start at all; say why and stay here.</summary>
        public void OnHostFailed(string reason)
        {
            IsError = true;
            StatusText = "The model page cannot be shown";
            Message = reason;
            IsWebVisible = false;
        }

        /// <summary>The allowance ran out: settle on what the last marker said.</summary>
        public void GiveUp()
        {
            OnPageMarker(_last, true);
        }

        /// <returns>True when the page has said everything it is going to say.</returns>
        public bool OnPageMarker(ModelPageMarker marker, bool givingUp)
        {
            // The marker is stored before any checks, so GiveUp later replays exactly this one.
            _last = marker;

            if (!marker.Present)
            {
                if (givingUp)
                {
                    IsError = true;
                    StatusText = "The model did not appear";
                    return true;
                }
                return false;
            }

            // Errors are checked before no-model and readiness, so an error marker wins even if
            // the other flags are set.
            if (marker.IsError)
            {
                IsError = true;
                StatusText = string.IsNullOrWhiteSpace(marker.Message)
                                 ? "The model page reported an error"
                                 : "The model page reported an error: " + marker.Message;
                return true;
            }

            if (marker.IsNoModel)
            {
                IsError = false;
                StatusText = string.IsNullOrWhiteSpace(marker.Message) ? "This project has no 3D model yet" : marker.Message;
                return true;
            }

            // For example, Elements "12345" gives " · 12,345 elements", grouped by the current
            // culture; text that is not a number drops the part.
            string elements = Int32.TryParse(marker.Elements, out int n) ? $" · {n:N0} elements" : "";

            if (marker.IsReady && marker.IsOverlayApplied)
            {
                IsError = false;
                StatusText = "Ready" + elements + " · progress shown";
                return true;
            }

            if (marker.IsReady)
            {
                IsError = false;
                StatusText = givingUp ? "Ready" + elements + " · no progress overlay"
                                      : "Model loaded" + elements + " · applying progress…";
                // A model that is ready but has no overlay only counts as final when giving up, so
                // the control keeps its timer running until then.
                return givingUp;
            }

            IsError = false;
            StatusText = "Loading the model…";
            // A marker that is present but not ready turns from loading into an error only when
            // the allowance has run out.
            if (givingUp)
            {
                IsError = true;
                StatusText = "The model is taking too long to load";
            }
            return givingUp;
        }
    }
}
