/*
 * Plain data holder for one Harcamalar listing row; the decimal fields keep money and quantities
 * exact, with no floating-point rounding.
 */
using System;

namespace Belribex.WebNet.Servis.Models
{
    public class Harcamalar
    {
        public long ID { get; set; }
        public string MALZEME { get; set; }
        public decimal MIKTAR { get; set; }
        public decimal FIYAT { get; set; }
        public decimal BORC { get; set; }
        public DateTime INSERT_DATE { get; set; }
        public string SATISIYAPAN { get; set; }
    }
}
