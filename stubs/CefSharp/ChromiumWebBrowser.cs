// Stand-in for CefSharp.WinForms.ChromiumWebBrowser, the CefSharp browser control for Windows
// Forms. It is a plain control that draws nothing: Load remembers the address, registered objects
// are kept by name, and scripts and reloads are only logged. Once a page is loaded, a person plays
// the whiteboard page's calls through the far end's file of the engine stand-in (README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using log4net;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Dictionary<string, object> _jsObjects = new Dictionary<string, object>();
        private readonly Browser _browser;
        private Thread _page;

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
            if (_page == null)
            {
                _page = new Thread(PlayPage) { IsBackground = true, Name = "whiteboard page" };
                _page.Start();
            }
        }

        /// <summary>
        /// The page's part of the far end: each "board show" or "board hide" line appended to the
        /// file the engine stand-in reads (in the folder the app hands the engine) calls showBoard
        /// or hideBoard on the bound objects, one call at a time on this thread, as CefSharp calls
        /// bound objects off the UI thread. Other lines are the engine's.
        /// </summary>
        private void PlayPage()
        {
            string path = Path.Combine(EasyVideoWin.Helpers.Utils.getAppDataPath(), "EasyVideoWinSdk_far_end.txt");
            long offset = File.Exists(path) ? new FileInfo(path).Length : 0;
            for (;;)
            {
                Thread.Sleep(250);
                string text;
                try
                {
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        offset = stream.Length < offset ? 0 : offset;
                        stream.Position = offset;
                        text = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                    }
                }
                catch (IOException)
                {
                    continue; // no file yet, or it was just removed
                }
                int whole = text.LastIndexOf('\n') + 1;
                offset += Encoding.UTF8.GetByteCount(text.Substring(0, whole));
                foreach (string line in text.Substring(0, whole).Split('\n'))
                {
                    string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 2 && words[0] == "board" && (words[1] == "show" || words[1] == "hide"))
                    {
                        CallBound(words[1] + "Board");
                    }
                }
            }
        }

        private void CallBound(string method)
        {
            foreach (object bound in _jsObjects.Values.ToArray())
            {
                try
                {
                    bound.GetType().GetMethod(method)?.Invoke(bound, null);
                }
                catch (TargetInvocationException e)
                {
                    log.ErrorFormat("{0} failed: {1}", method, e.InnerException);
                }
            }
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
