/*
 * Holds a fixed username, password and company id that never refresh: HasValidCredentials is
 * always true, RefreshUsernamePassword always returns false and Init does nothing. Equality looks
 * only at Username and Password and ignores CompanyId, and only another StaticCredentials can be
 * equal.
 */
namespace Peak.Tools
{
    public class StaticCredentials : IRefreshableCredentials, System.IEquatable<IRefreshableCredentials>
    {
        public StaticCredentials() : this(null, null, null)
        {
        }

        public StaticCredentials(string username, string password) : this(username, password, null)
        {
        }

        public StaticCredentials(string username, string password, string companyId)
        {
            this.Username = username;
            this.Password = password;
            this.CompanyId = companyId;
        }

        public bool HasValidCredentials => true;
        public string CompanyId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool RefreshUsernamePassword(string oldUsername, string oldPassword) => false;
        public void Init() { }

        public override bool Equals(object obj)
        {
            if (!(obj is StaticCredentials other))
            {
                return false;
            }

            return this.Username.SafeEquals(other.Username) && this.Password.SafeEquals(other.Password);
        }

        public override int GetHashCode()
        {
            // Adding the hashes as long avoids int overflow, and the remainder keeps the result in
            // int range: two hashes of 2,000,000,000 sum to 4,000,000,000 and give 1,852,516,353.
            return unchecked((int)(((long)this.Username.SafeGetHashCode() + this.Password.SafeGetHashCode()) % int.MaxValue));
        }

        public bool Equals(IRefreshableCredentials obj) => Equals((object)obj);
    }
}
