/*
 * Gives the identity of this machine and user; CommonSystem builds the id by hashing the machine
 * name, the user name and a salt.
 */
namespace CoreLibrary
{
    public interface ISystemCalls
    {
        string GetUniqueId(string salt = "");

        string GetCurrentUser();
    }
}
