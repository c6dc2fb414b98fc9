/*
 * UserManagement writes these result codes to the console. Failure codes end in ":ERROR" and go
 * with exit code 1, while SA_ codes mark a successful add, modify or delete. Callers parse these
 * exact strings.
 */
namespace SyleVel
{
    /// <summary>
    /// Errors as per requirement.
    /// </summary>
    public static class UserManagementErrors
    {
        public const string ERROR_ACTIVE_DIRECTORY_ACCOUNT_RESOLUTION_FAILED = "ERROR_ACTIVE_DIRECTORY_ACCOUNT_RESOLUTION_FAILED:ERROR";
        public const string ERROR_USER_ALREADY_EXISTS = "ERROR_USER_ALREADY_EXISTS:ERROR";
        public const string ERROR_NO_SUCH_USER = "ERROR_NO_SUCH_USER:ERROR";
        public const string ERROR = "ERROR:ERROR";
        public const string ERROR_EXCEPTION = "ERROR_EXCEPTION:ERROR";
        public const string SA_USER_ADDED = "SA_USER_ADDED";
        public const string SA_USER_MODIFIED = "SA_USER_MODIFIED";
        public const string SA_USER_DELETED = "SA_USER_DELETED";
    }
}
