// Stand-in for CefSharp.WinForms.ChromiumWebBrowser, the CefSharp browser control for Windows
// Forms. It is a plain control that draws nothing: Load remembers the address, registered objects
// are kept by name, and scripts and reloads are only logged.
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using log4net;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Dictionary<string, object> _jsObjects = new Dictionary<string, object>();
        private readonly Browser _browser;

        public ChromiumWebBrowser(string address)
        {
            Address = address;
            _browser = new Browser(this);
        }

        public string Address { get; private set; }

        public void Load(string url)
        {
            Address = url;
            log.InfoFormat("load {0}", url);
        }

        public void RegisterAsyncJsObject(string name, object objectToBind)
        {
            _jsObjects[name] = objectToBind;
        }

        public IBrowser GetBrowser()
        {
            return _browser;
        }

        public void Reload(bool ignoreCache)
        {
            log.InfoFormat("reload {0}, ignore cache: {1}", Address, ignoreCache);
        }

        /// <summary>
        /// The browser behind the control; a page here has a single frame, so it is its own main frame.
        /// </summary>
        private class Browser : IBrowser, IFrame
        {
            private readonly ChromiumWebBrowser _owner;

            public Browser(ChromiumWebBrowser owner)
            {
                _owner = owner;
            }

            public IFrame MainFrame
            {
                get { return this; }
            }

            public void Reload(bool ignoreCache)
            {
                _owner.Reload(ignoreCache);
            }

            public void ExecuteJavaScriptAsync(string code, string scriptUrl, int startLine)
            {
                log.DebugFormat("script not run on {0}: {1}", _owner.Address, code);
            }
        }
    }
}
