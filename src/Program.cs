using System;
using System.Windows.Forms;

namespace LiveBoard
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // PDF captions ask for "Arial", which a machine without Windows fonts lacks.
            PdfSharp.Fonts.GlobalFontSettings.FallbackFontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
