// Host example for the add-in: Word can't be had, so this program does Word's part and no more.
// It creates the add-in as Word creates a COM add-in, raises its connection and start-up, right-
// clicks once (the add-in adds its menu item), clicks the 泰微课 button (sign-in, then the search
// form), and lists what was inserted into the document.
using System;
using NetOffice.OfficeApi;
using NetOffice.Tools;
using NetOffice.WordApi;

namespace WordHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application word = new Application();
            IDTExtensibility2 addin = new Twk_AddIn.WordAddIn();
            Array custom = new object[0];
            addin.OnConnection(word, ext_ConnectMode.ext_cm_Startup, addin, ref custom);
            addin.OnStartupComplete(ref custom);

            word.RightClick();
            ((CommandBarButton)word.CommandBars["Standard"].Controls["泰微课"]).Execute();

            foreach (object item in word.ActiveDocument.Content)
            {
                Hyperlink link = item as Hyperlink;
                Console.WriteLine(link != null ? string.Format("超链接：{0}（{1}）", link.TextToDisplay, link.Address) : "二维码图片");
            }
        }
    }
}
