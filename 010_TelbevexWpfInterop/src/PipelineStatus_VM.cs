/*
 * Holds the sign-in state a WPF view binds to: whether authentication is running, who is signed
 * in, and a running text log. Step1to4_SignIn drives a pipeline's sign-in through a WpfAuth built
 * from the pipeline's own settings. Both it and SignOut end by calling
 * RefreshAuthStatusBindingsAsync, which reads the pipeline's user to rebuild the login labels.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Telbevex.TrafficRouter.Base;
using Telbevex.MSALInterop;
using System.Windows;

using Telbevex.Base.Objects;

namespace Telbevex.WpfInterop
{
    public class PipelineStatus_VM:Base_VM
    {
        bool _IsAuthenticating;
        public bool IsAuthenticating
        {
            get
            {
                return _IsAuthenticating;
            }
            set
            {
                // IsEnabled from Base_VM is kept equal to this flag on every set.
                IsEnabled = value;
                _IsAuthenticating = value;
                RaisePropertyChanged("IsAuthenticating");
            }
        }

        string _LoggedInAs;
        public string LoggedInAs
        {
            get
            {
                return _LoggedInAs;
            }
            set
            {
                _LoggedInAs = value;
                RaisePropertyChanged("LoggedInAs");
            }
        }

        string _LoggedInAsEmail;
        public string LoggedInAsEmail
        {
            get
            {
                return _LoggedInAsEmail;
            }
            set
            {
                _LoggedInAsEmail = value;
                RaisePropertyChanged("LoggedInAsEmail");
            }
        }

        /// <summary>
        /// Milliseconds spent in the last Step1to4_SignIn call, whether it succeeded or failed.
        /// </summary>
        public Int64 Step1_TimeTaken { get; private set; }
        string _AuthLog;
        public string AuthLog
        {
            get
            {
                return _AuthLog;
            }
            set
            {
                _AuthLog = value;
                RaisePropertyChanged("AuthLog");
            }
        }
   
        #region auth support

        /// <summary>
        /// The labels become "Not logged in." for a null pipeline, a null user, or a pipeline that
        /// is not signed in; otherwise they show the user's D and email.
        /// </summary>
        public virtual async Task RefreshAuthStatusBindingsAsync(PipelineBase pipeline)
        {
            if (pipeline == null || pipeline.currentUser == null)
            {
                LoggedInAs = "Not logged in.";
                LoggedInAsEmail = "";
                return;
            }

            if (pipeline.IsSignedIn == false)
            {
                LoggedInAs = "Not logged in.";
                LoggedInAsEmail = "";
                return;
            }

            if (pipeline.currentUser != null)
            {
                LoggedInAs = "Logged in as: " + pipeline.currentUser.D;
                LoggedInAsEmail = pipeline.currentUser.GetEmail();
            }
            else
            {
                LoggedInAs = "Signed in.";
                LoggedInAsEmail = "";
            }
        }

        public async Task Step1to4_SignIn(PipelineAPI pipeline)
        {
            IsAuthenticating = true; // ensure the menu is not clickable
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            string owner = "Pipe " + pipeline.GetType().Name + " status: Auth - ";

            try
            {

                AuthLog = "Authenticating has begun";

                // connect to the router
                await pipeline.Step1to4_SignIn(new WpfAuth(pipeline.MSALAppContext, pipeline.MSALcache_dir,pipeline.IsAdditionalLoggingEnabled));
                AuthLog = AuthLog + Environment.NewLine + "Authenticated successfully.";
            }
            catch (Exception ex)
            {
                AuthLog = AuthLog + Environment.NewLine + "Error: " + ex.Message;
                AuthLog = AuthLog + Environment.NewLine + "Log: " + pipeline.Step1Log;
                // A message containing "login failed" in any letter case is replaced by a plain
                // "Login failed." exception; every other error is rethrown after the pipeline's
                // Step1Log has been added to AuthLog.
                if (ex.Message.ToLower().Contains("login failed")) throw new Exception("Login failed.");
                throw ex;
            }
            finally
            {
                this.Step1_TimeTaken = stopWatch.ElapsedMilliseconds;
                // Integer division truncates, so 2750 ms is logged as 2s; this block and the
                // refresh after it run on both success and failure.
                AuthLog += Environment.NewLine + "Time taken: " + Step1_TimeTaken / 1000 + "s";
                this.IsAuthenticating = false;
                await RefreshAuthStatusBindingsAsync(pipeline);
            }
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. A null pipeline skips the sign-out
        /// call but still refreshes the labels to "Not logged in."
        /// </summary>
        public virtual async void SignOut(PipelineBase pipeline)
        {
            AuthLog = AuthLog + Environment.NewLine + "Signing Out.";
            if (pipeline != null)
                await pipeline.SignOut();
            // This assignment replaces the log rather than appending to it, so the "Signing Out."
            // line and all earlier entries are discarded.
            AuthLog = "Signed out successfully.";
            await RefreshAuthStatusBindingsAsync(pipeline);
    
        }

        #endregion
    }
}
