using System.Net;
using System.Windows;



namespace FensaRel.Framework
{
    internal static class HelpFileLauncher
    {
        // Connection with remote helpfile server, that points to the latest helpfile.
        private static bool RemoteFileExists(string url)
        {
            try
            {
                //Creating the HttpWebRequest
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                //Setting the Request method HEAD, you can also use GET too.
                request.Method = "HEAD";
                //Getting the Web Response.
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                response.Close();

                //Returns TRUE if the Status code == 200 or any other success status code.
                return response.StatusCode == HttpStatusCode.OK;
            }
            catch
            {
                //Any exception will returns false.
                return false;
            }
        }


        internal static void ShowURL(string url, string warning, Window owner = null)
        {
            // Opens the URL in the default handler only when reachable, otherwise shows the
            // offline window with the warning.
            if (RemoteFileExists(url))
            {
                // Avoid conflict with Topmost?
                if (owner!=null)
                    owner.WindowState = WindowState.Minimized;

                System.Diagnostics.Process.Start(url);
            }
            else
            {
                // Show offline window fallback
                HelpFileOfflineWindow.ShowDialog(url, warning);
            }
        }
    }
}
