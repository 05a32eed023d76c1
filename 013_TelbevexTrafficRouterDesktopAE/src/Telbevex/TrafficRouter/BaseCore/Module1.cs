/*
 * Lets BaseCore code log by passing each message unchanged to PipelineDesktopAE.WriteLog.
 */
using Telbevex.TrafficRouter.DesktopAE;
using System.Runtime.CompilerServices;

namespace Telbevex.TrafficRouter.BaseCore
{
    public static class Module1
    {
        public static void Log(string val)
        {
            PipelineDesktopAE.WriteLog(val);
        }
    }
}
