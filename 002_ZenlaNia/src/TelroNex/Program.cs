/*
 * Entry point that refuses to run without arguments, loads them into EDefterClient, and runs the
 * operation named by the first argument.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace TelroNex
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // With no arguments it shows a message and returns before any parsing, so no result
            // file is written.
            if (args.Count() <= 0)
            {
                MessageBox.Show("Program yanlızca Jalbetro e-defter paketi ile çalışabilir !...");
                Application.Exit();
                return;
            }
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                EDefterClient.ParametreleriAta(args);
                // Names are compared exactly and case-sensitively; an unknown name matches no
                // branch and the program ends without doing anything.
                if (EDefterClient.Islem == "BeratGonder")
                {
                    EDefterClient.Berat_Gonder();
                }
                else if (EDefterClient.Islem == "OnayliBeratAl")
                {
                    EDefterClient.Onayli_BeratAl();
                }
                else if (EDefterClient.Islem == "BeratDurumSorgula")
                {
                    EDefterClient.Berat_DurumSorgula();
                }
            }
            catch (Exception ex)
            {
                // Every exception ends here as a message box, including the
                // IndexOutOfRangeException from an argument array that is too short.
                MessageBox.Show("Hata oluştu: " + ex.Message);
            }

        }
    }
}
