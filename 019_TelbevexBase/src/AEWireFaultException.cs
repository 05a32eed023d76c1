using System;

namespace Telbevex.Base
{
	/// <summary>
	/// An AE wire fault: a user-visible communications failure raised by the traffic router
	/// or the shared foundation (server returned an exception, client-side rejection or
	/// transport failure).
	/// </summary>
	public sealed class AeWireFaultException : Exception
	{
		/// <summary>The router call details, for log correlation. May be null.</summary>
		public TrafficRouterCallInfo CallInfo { get; }

		/// <summary>The payload dump, where applicable.</summary>
		public string Detail { get; }

		/// <summary>
		/// detail and callInfo may be null. ToString then prints an empty Detail.
		/// </summary>
		public AeWireFaultException(string message, string detail, TrafficRouterCallInfo callInfo)
			: base(message)
		{
			this.Detail = detail;
			this.CallInfo = callInfo;
		}

		public override string ToString()
		{
			return base.ToString() + Environment.NewLine + "Detail: " + this.Detail;
		}
	}
}
