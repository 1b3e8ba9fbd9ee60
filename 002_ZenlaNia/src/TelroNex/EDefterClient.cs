/*
 * Holds the parameters of one run in static properties and hands them to a new ZenlaNia object for
 * one of three ledger operations. ParametreleriAta must run first, because it fills every property
 * from a fixed-position argument array. The three operation methods then only read those
 * properties. State is shared process-wide, so a second call to ParametreleriAta overwrites the
 * values of the first.
 */
namespace TelroNex
{
    public static class EDefterClient
    {
        static string _sonucDosyaAdi;

        public static string SonucDosyaAdi
        {
            get { return _sonucDosyaAdi; }
            set { _sonucDosyaAdi = value; }
        }

        static string _Islem;

        public static string Islem
        {
            get { return _Islem; }
            set { _Islem = value; }
        }

        static string _SmartCardPin;

        public static string SmartCardPin
        {
            get { return _SmartCardPin; }
            set { _SmartCardPin = value; }
        }

        static string _TestOrCanli;

        public static string TestOrCanli
        {
            get { return _TestOrCanli; }
            set { _TestOrCanli = value; }
        }

        static string _GonderilecekDosyaAdi;

        public static string GonderilecekDosyaAdi
        {
            get { return _GonderilecekDosyaAdi; }
            set { _GonderilecekDosyaAdi = value; }
        }

        static string _KaydedilecekDosyaYolu;

        public static string KaydedilecekDosyaYolu
        {
            get { return _KaydedilecekDosyaYolu; }
            set { _KaydedilecekDosyaYolu = value; }
        }

        static string _LisansDosyaAdi;
        public static string LisansDosyaAdi
        {
            get { return _LisansDosyaAdi; }
            set { _LisansDosyaAdi = value; }
        }

        static string[] _args;

        public static string[] programArgs
        {
            get { return _args; }
            set { _args = value; }
        }

        static string _Terminal;

        public static string Terminal
        {
            get { return _Terminal; }
            set { _Terminal = value; }
        }

        static long _Slot;

        public static long Slot
        {
            get { return _Slot; }
            set { _Slot = value; }
        }

        static int maliMuhurTipi;

        public static int MaliMuhurTipi
        {
            get { return maliMuhurTipi; }
            set { maliMuhurTipi = value; }
        }

        static bool _Nitelikli;

        public static bool Nitelikli
        {
            get { return _Nitelikli; }
            set { _Nitelikli = value; }
        }

        /// <summary>
        /// Maps args by position: 0 operation name, 1 card PIN, 2 TestOrCanli, 3 result file, 4
        /// file to send or id, 5 save folder, 6 licence file, 7 mali muhur type, 8 Terminal, 9
        /// Slot, 10 Nitelikli flag. The array needs at least 11 entries; a shorter one throws
        /// IndexOutOfRangeException at the first missing index, after the earlier properties are
        /// already set.
        /// </summary>
        public static void ParametreleriAta(string[] args)
        {
            Islem = args[0];
            SmartCardPin = args[1];
            TestOrCanli = args[2];
            SonucDosyaAdi = args[3];
            GonderilecekDosyaAdi = args[4];
            KaydedilecekDosyaYolu = args[5];
            LisansDosyaAdi = args[6];
            int _maliMuhurTipi;
            // A value that is not an integer falls back to 1, so "2" gives 2 and "abc" or "" gives
            // 1.
            if (int.TryParse(args[7], out _maliMuhurTipi))
            {
                MaliMuhurTipi = _maliMuhurTipi;
            }
            else
            {
                MaliMuhurTipi = 1;
            }
            Terminal = args[8];
            long _slot;
            // An unparseable slot, such as an empty string, falls back to slot 0.
            if (long.TryParse(args[9], out _slot))
            {
                Slot = _slot;
            }
            else
            {
                Slot = 0;
            }

            int _Nitelikli;
            // Only the integer 1 turns Nitelikli on; "0", "2" and non-numeric text all give false.
            if (int.TryParse(args[10], out _Nitelikli))
            {
                Nitelikli = _Nitelikli == 1;
            }
            else
            {
                Nitelikli = false;
            }
        }

        /// <summary>
        /// GonderilecekDosyaAdi is passed where ZenlaNia expects the id of the file to query, not a
        /// local path.
        /// </summary>
        public static void Berat_DurumSorgula()
        {
            ZenlaNia.ZenlaNia op = new ZenlaNia.ZenlaNia();
            op.BeratDurumSorgula(SmartCardPin, GonderilecekDosyaAdi, TestOrCanli, SonucDosyaAdi, LisansDosyaAdi);
        }

        /// <summary>
        /// The same argument serves as the id of the file to fetch, and KaydedilecekDosyaYolu names
        /// the folder the downloaded file is written to.
        /// </summary>
        public static void Onayli_BeratAl()
        {
            ZenlaNia.ZenlaNia op = new ZenlaNia.ZenlaNia();
            op.OnayliBeratAl(SmartCardPin, GonderilecekDosyaAdi, TestOrCanli, KaydedilecekDosyaYolu, SonucDosyaAdi, LisansDosyaAdi);
        }

        /// <summary>
        /// Here GonderilecekDosyaAdi is the full path of the local file that is uploaded.
        /// </summary>
        public static void Berat_Gonder()
        {
            ZenlaNia.ZenlaNia op = new ZenlaNia.ZenlaNia();
            op.BeratGonder(SmartCardPin, GonderilecekDosyaAdi, TestOrCanli, SonucDosyaAdi, LisansDosyaAdi);
        }
    }
}
