/*
 * Names result codes returned by the native calls. Only Partial is compared in code, where
 * SyncQuarantine treats it as a partial success. ErrorCode is a plain int, so it may hold values
 * not named here.
 */
namespace Lanvadex
{
	public enum LanvadexResult
	{
		Error = 200,
		Partial = 201,

		ConstraintViolation = 2760,
		UniqueConstraintViolation = 3016,
		CheckConstraintViolation = 3272,
		ForeignKeyConstraintViolation = 3528,

		NetworkConnectionFailed = 456,

		AuthenticationFailed = 712,
		PermissionDenied = 968,
		Http400 = 1224,
		Http406 = 1480,
		Http500 = 1736,
		Http404 = 1992,
		Http502 = 2248,
		HttpOther = 2504,

		SyncRejectByRule = 3784,
		WrongDbfile = 4040,
		ServerRollbackDetected = 4296,
		DbfileNotFound = 4552,
		TooManyDeadlocks = 4808,
		LicenseError = 5064,

		InvalidArg = 7880,

		InvalidDbfileName = 13000,
		InvalidAuthSchemeString = 13256,
		Unsupported = 13512
	}
}
