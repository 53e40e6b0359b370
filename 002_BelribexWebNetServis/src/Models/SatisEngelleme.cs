/*
 * Plain data holder for one row; AKTIFMI is an int flag, not a bool.
 */
namespace Belribex.WebNet.Servis.Models
{
    public class SatisEngelleme
    {
        public long ID { get; set; }
        public string MALZEME { get; set; }
        public decimal SATISFIYATI { get; set; }
        public int AKTIFMI { get; set; }
    }
}
