/*
 * Enumerations for the remote-API contracts. No member has an explicit value, so each is numbered
 * by its position from zero.
 */
namespace RemoteApi.Common
{
	public enum ApiModeDto
	{
		Vapix
	}

	public enum NetworkStatus
	{
		Ok
	}

	public enum MaintenanceStatus
	{
		Inactive
	}

	public enum DeviceOperationResult
	{
		Success,
		Failure
	}

	public enum DatabaseModification
	{
		Added,
		Modified,
		Removed
	}

	public enum RequiredSecurityMode
	{
		None,
		Https
	}

	public enum ErrorStatusDto
	{
		Ok,
		Error
	}
}
