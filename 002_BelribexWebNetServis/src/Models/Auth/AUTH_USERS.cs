/*
 * Plain property bag whose members match the AUTH_USERS columns, keyed by a long USERID.
 */
namespace Belribex.WebNet.Servis.Models.Auth
{
    public class AUTH_USERS
    {
        public long USERID { get; set; }
        public string USERNAME { get; set; }
        public string NAME { get; set; }
        public string SURNAME { get; set; }
        public string EMAIL { get; set; }
    }
}
