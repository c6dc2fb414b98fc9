using System.ServiceProcess;

namespace Licensing.Common
{
	/// <summary>
	/// Wait condition for service
	/// </summary>
	public enum WaitForService
	{
		/// <summary>
		/// Wait for the service to start. Maps to ServiceControllerStatus::Running.
		/// </summary>
		ToStart,

		/// <summary>
		/// Wait for the service to stop. Maps to ServiceControllerStatus::Stopped.
		/// </summary>
		ToStop,

		/// <summary>
		/// Wait for the service to pause. Maps to ServiceControllerStatus::Paused.
		/// </summary>
		ToPause
	}
	/// <summary>
	/// Return results of the service calls.
	/// </summary>
	public enum WindowsServiceStatus
	{
		/// <summary>
		/// ServiceNotFound is declared equal to None, so both have the value 0 and a switch cannot
		/// tell them apart; a case for one is a case for the other, and a default-initialized
		/// status reads as ServiceNotFound.
		/// </summary>
		None,

		/// <summary>
		/// Service was not found.
		/// </summary>
		ServiceNotFound = None,

		/// <summary>
		/// Operation performed successfully.
		/// </summary>
		Successful,

		/// <summary>
		/// Operation did not complete. Mostly due to a service not starting.
		/// </summary>
		Failed,

		/// <summary>
		/// Operation timed out while waiting to complete.
		/// </summary>
		TimedOut
	}
}
