/*
 * A set of company id, username and password that can be compared, initialized and refreshed from
 * the old values.
 */
namespace Peak.Tools
{
    public interface IRefreshableCredentials : IEquatable<IRefreshableCredentials>
    {
        bool HasValidCredentials { get; }

        string CompanyId { get; }

        string Username { get; }

        string Password { get; }

        bool RefreshUsernamePassword(string oldUsername, string oldPassword);

        void Init();
    }
}
