// Stand-in for the outside library CefSharp.Wpf (embedded Chromium browser control).
// Plain stand-in: there is no browser engine; the control keeps the address it was asked to load and
// runs no script.
using System.Threading.Tasks;
using System.Windows.Controls;

namespace CefSharp
{
    public static class WebBrowserExtensions
    {
        /// <summary>No engine runs the script; completes at once.</summary>
        public static Task EvaluateScriptAsync(this Wpf.ChromiumWebBrowser browser, string script)
        {
            return Task.FromResult<object>(null);
        }
    }
}

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl
    {
        public string Address { get; private set; }

        public void LoadUrl(string url)
        {
            Address = url;
        }

        /// <summary>No engine runs, so there is nothing to release.</summary>
        public void Dispose()
        {
        }
    }
}
