/*
 * Exception whose message is the reason text passed to the constructor.
 */
using System;

namespace Telbevex.Desktop
{
    public sealed class TeamScopeBuildException : Exception
    {
        public TeamScopeBuildException(string serverReason) : base(serverReason)
        {
        }
    }
}
