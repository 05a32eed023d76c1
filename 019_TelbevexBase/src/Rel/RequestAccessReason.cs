/*
 * Gives access-request reasons fixed integer codes, with None as the zero default.
 */
namespace Telbevex.Base.Rel {
	public enum RequestAccessReason {
		None = 0,
		CodeNotRecognised = 1,
		CodeOnWrongObjectType = 2,
		RequesterNotAUser = 3,
		WrongLength = 4,
	}
}
