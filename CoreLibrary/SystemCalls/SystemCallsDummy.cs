/*
 * Implements ISystemCalls with fixed strings instead of reading machine or user details.
 */
namespace CoreLibrary.SystemCalls
{
    class SystemCallsDummy: ISystemCalls
    {
        public string GetUniqueId(string salt = "")
        {
            // With the default empty salt, the result is "_no_unique_id".
            return salt + "_no_unique_id";
        }

        public string GetCurrentUser()
        {
            return "no_current_user";
        }
    }
}
