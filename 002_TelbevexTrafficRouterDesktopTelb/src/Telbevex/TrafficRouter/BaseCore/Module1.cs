/*
 * Forwards each Log string unchanged to PipelineDesktopTelbevex.WriteLog.
 */
using Telbevex.TrafficRouter.DesktopTelbevex;

namespace Telbevex.TrafficRouter.BaseCore
{
    public static class Module1
    {
        public static void Log(string val)
        {
            PipelineDesktopTelbevex.WriteLog(val);
        }
    }
}
