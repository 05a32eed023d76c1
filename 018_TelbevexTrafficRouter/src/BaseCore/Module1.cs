/*
 * Passes each log message straight to PipelineDesktopDAD.WriteLog, adding nothing.
 */
using Telbevex.TrafficRouter.DesktopDAD;

namespace Telbevex.TrafficRouter.BaseCore
{
    static public class Module1
    {
        static public void Log(string val)
        {
            PipelineDesktopDAD.WriteLog(val);
        }
    }
}
