// Stand-in for the CefSharp library's browser interfaces (namespace CefSharp), with only the
// members the app calls. The browser behind them shows nothing and runs no script.
namespace CefSharp
{
    public interface IWebBrowser
    {
        /// <summary>The address last loaded.</summary>
        string Address { get; }

        void Load(string url);

        /// <summary>Binds an object under the given name for the page's script to call.</summary>
        void RegisterAsyncJsObject(string name, object objectToBind);

        IBrowser GetBrowser();
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }

        void Reload(bool ignoreCache);
    }

    public interface IFrame
    {
        void ExecuteJavaScriptAsync(string code, string scriptUrl, int startLine);
    }
}
