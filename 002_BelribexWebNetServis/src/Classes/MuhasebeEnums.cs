/*
 * The nested static classes BorcAlacakTuru and FormTuru each hold one integer constant, so callers
 * can use these codes by name.
 */
namespace Belribex.WebNet.Servis.Classes
{
    public class MuhasebeEnums
    {
        public static class BorcAlacakTuru
        {
            public const int Tahsilat = 2;
        }

        public static class FormTuru
        {
            public const int KrediYukleme = 10;
        }
    }
}
