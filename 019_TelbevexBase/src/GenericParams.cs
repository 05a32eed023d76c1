/*
 * Database connection settings (server, database, user, password), each defaulting to an empty
 * string.
 */
namespace Telbevex.Base
{
    public class GenericParams
    {
        public string DatabaseName { get; set; } = "";
        public string Password { get; set; } = "";
        public string ServerName { get; set; } = "";

        public string UserName { get; set; } = "";
    }
}
