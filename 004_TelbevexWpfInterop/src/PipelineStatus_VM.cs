/*
 * Keeps a session pipeline's sign-in state ready for WPF bindings: a busy flag, the user display
 * text and email, a running authentication log and how long the last sign-in took. Step1to4_SignIn
 * runs the pipeline's sign-in with a WpfAuth built from the pipeline's own settings and appends
 * progress or errors to AuthLog. Its finally block then records the time, clears the busy flag and
 * refreshes the user bindings. SignOut signs the pipeline out and refreshes the same bindings.
 * Every setter raises PropertyChanged with its property name so that bound views update.
 */
namespace Telbevex.WpfInterop
{
  using System;
  using System.Linq;
  using System.Threading.Tasks;

  public class PipelineStatus_VM : Base_VM
  {
    private bool _IsAuthenticating;
    private string _LoggedInAs;
    private string _LoggedInAsEmail;
    private string _AuthLog;

    public bool IsAuthenticating
    {
      get { return _IsAuthenticating; }
      // IsEnabled is set to the opposite of the flag, so controls bound to it are disabled for the
      // whole sign-in. IsEnabled changes before the flag does and before its notification is
      // raised.
      set { this.IsEnabled = !value; _IsAuthenticating = value; RaisePropertyChanged("IsAuthenticating"); }
    }

    public string LoggedInAs
    {
      get { return _LoggedInAs; }
      set { _LoggedInAs = value; RaisePropertyChanged("LoggedInAs"); }
    }

    public string LoggedInAsEmail
    {
      get { return _LoggedInAsEmail; }
      set { _LoggedInAsEmail = value; RaisePropertyChanged("LoggedInAsEmail"); }
    }

    /// <summary>
    /// Milliseconds taken by the last Step1to4_SignIn, whether it succeeded or threw. The setter is
    /// private and raises no change notification.
    /// </summary>
    public long Step1_TimeTaken { get; private set; }

    public string AuthLog
    {
      get { return _AuthLog; }
      set { _AuthLog = value; RaisePropertyChanged("AuthLog"); }
    }

    /// <summary>
    /// A null pipeline, a missing current user or a pipeline that is not signed in all give "Not
    /// logged in." and an empty email. Otherwise the text is "Logged in as: " plus the user's D,
    /// and the email comes from GetEmail(). The method contains no await, so it completes
    /// synchronously.
    /// </summary>
    public virtual async Task RefreshAuthStatusBindingsAsync(Telbevex.Api.ActivityExchange.Session.PipelineBase pipeline)
    {
      if (pipeline == null || pipeline.currentUser == null)
      {
        this.LoggedInAs = "Not logged in.";
        this.LoggedInAsEmail = "";
      }
      else
      {
        if (!pipeline.IsSignedIn)
        {
          this.LoggedInAs = "Not logged in.";
          this.LoggedInAsEmail = "";
        }
        else
        {
          if (pipeline.currentUser != null)
          {
            this.LoggedInAs = "Logged in as: " + pipeline.currentUser.D;
            this.LoggedInAsEmail = pipeline.currentUser.GetEmail();
          }
          else
          {
            this.LoggedInAs = "Signed in.";
            this.LoggedInAsEmail = "";
          }
        }
      }
    }

    public async Task Step1to4_SignIn(Telbevex.Api.ActivityExchange.Session.PipelineAPI pipeline)
    {
      // The busy flag is raised before anything is awaited, so the view is disabled before
      // authentication starts.
      this.IsAuthenticating = true;
      System.Diagnostics.Stopwatch stopWatch = new();

      stopWatch.Start();

      try
      {
        this.AuthLog = "Authenticating has begun";

        // The MSAL app context, cache directory and logging flag are read from this same pipeline,
        // so they must be set before this call.
        await pipeline.Step1to4_SignIn(new WpfAuth(pipeline.MSALAppContext, pipeline.MSALcache_dir, pipeline.IsAdditionalLoggingEnabled));
        this.AuthLog = this.AuthLog + Environment.NewLine + "Authenticated successfully.";
      }
      catch (System.Exception e)
      {
        this.AuthLog = this.AuthLog + Environment.NewLine + "Error: " + e.Message;
        this.AuthLog = this.AuthLog + Environment.NewLine + "Log: " + pipeline.Step1Log;

        // The error and the pipeline's Step1Log are already in AuthLog. A message containing
        // "login failed" in any letter case is replaced by a plain "Login failed." exception. Any
        // other exception is rethrown.
        if (e.Message.ToLower().Contains("login failed"))
          throw new System.Exception("Login failed.");
        else
          throw e;
      }
      finally
      {
        // This runs on success and on failure. Integer division truncates, so 2500 ms logs "Time
        // taken: 2s" and 900 ms logs "0s".
        Step1_TimeTaken = stopWatch.ElapsedMilliseconds;
        this.AuthLog += $"{Environment.NewLine}Time taken: {this.Step1_TimeTaken / 1000}s";

        this.IsAuthenticating = false;

        // The bindings are refreshed only after the busy flag is cleared and the time has been
        // logged.
        await this.RefreshAuthStatusBindingsAsync(pipeline);
      }
    }

    /// <summary>
    /// With a null pipeline the sign-out call is skipped, but the log is still reset and the
    /// bindings show "Not logged in.".
    /// </summary>
    public virtual async void SignOut(Telbevex.Api.ActivityExchange.Session.PipelineBase pipeline)
    {
      this.AuthLog = this.AuthLog + Environment.NewLine + "Signing Out.";

      if (pipeline != null)
        await pipeline.SignOut();

      // This replaces the whole log, including the "Signing Out." line appended just above.
      this.AuthLog = "Signed out successfully.";
      await this.RefreshAuthStatusBindingsAsync(pipeline);
    }
  }
}
