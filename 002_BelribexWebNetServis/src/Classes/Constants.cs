/*
 * DonemSec returns, as text, the highest DEF_MUHASEBE_DONEM ID whose start and end dates enclose
 * the database server's current date.
 */
using Belribex.WebTools.Classes;

namespace Belribex.WebNet.Servis.Classes
{
    public class Constants
    {
        public string DonemSec()
        {
            return SQL.ExecuteScalar("SELECT MAX(ID) FROM dbo.DEF_MUHASEBE_DONEM WHERE getdate() BETWEEN BASLANGICTARIHI AND BITISTARIHI",
                SQL.DatabaseIp, SQL.DatabaseName, SQL.DatabaseUserName, SQL.DatabasePassword);
        }
    }
}
