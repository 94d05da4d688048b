/*
 * Identifies a server by name, address and port, with an optional database name. Equality, hashing
 * and the text form use only the first three.
 */
namespace DatabaseHelper.Models
{
    public class MappingAndServer
    {
        public MappingAndServer() { }

        public MappingAndServer(string serverName)
        {
            ServerName = serverName;
        }

        public MappingAndServer(string serverName, string address, int port)
        {
            ServerName = serverName;
            Address = address;
            Port = port;
        }

        public string ServerName { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
        public string DatabaseName { get; set; }

        public override bool Equals(object obj)
        {
            // Any object that is not a MappingAndServer, or null, compares unequal.
            var that = obj as MappingAndServer;

            if (that == null)
            {
                return false;
            }

            return string.Equals(this.Address, that.Address) && string.Equals(this.ServerName, that.ServerName) && this.Port.Equals(that.Port);
        }

        public override int GetHashCode()
        {
            const int primeNumber = 2147483647;

            // Sums the three hashes in a long, which reaches about 6.4 billion at most without
            // overflow, then reduces the sum modulo int.MaxValue to fit an int: a sum of
            // 2147483650 gives 3.
            return (int)(((long)(Address?.GetHashCode() ?? 0) + (ServerName?.GetHashCode() ?? 0) + Port.GetHashCode()) % primeNumber);
        }

        public override string ToString()
        {
            return $"{ServerName};{Address};{Port}";
        }
    }
}
