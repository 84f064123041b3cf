// Stand-in of the Vuplex web view package (Vuplex.WebView): a prefab that, when initialised, makes
// its view two levels below itself with a collider on its own layer, and a web view that keeps its
// address and raises UrlChanged when it loads another. Nothing is rendered and nothing is fetched.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    public class UrlChangedEventArgs : EventArgs
    {
        public string Url { get; }
        public UrlChangedEventArgs(string url) { Url = url; }
    }

    public interface IWebView
    {
        string Url { get; }
        event EventHandler<UrlChangedEventArgs> UrlChanged;
        void LoadUrl(string url);
    }

    class StandInWebView : IWebView
    {
        public string Url { get; private set; }
        public event EventHandler<UrlChangedEventArgs> UrlChanged;

        public void LoadUrl(string url)
        {
            Url = url;
            UrlChanged?.Invoke(this, new UrlChangedEventArgs(url));
        }
    }

    public class WebViewPrefab : MonoBehaviour
    {
        readonly TaskCompletionSource<bool> initialized = new();
        public string InitialUrl;
        public bool ClickingEnabled = true;
        public bool HoveringEnabled = true;
        public bool ScrollingEnabled = true;
        public IWebView WebView { get; private set; }

        public Task WaitUntilInitialized() => initialized.Task;

        void Start()
        {
            var resizer = new GameObject("WebViewPrefabResizer") { layer = gameObject.layer };
            resizer.transform.SetParent(transform, false);
            var view = new GameObject("WebViewPrefabView") { layer = gameObject.layer };
            view.transform.SetParent(resizer.transform, false);
            view.AddComponent<BoxCollider>().size = new Vector3(1, 1, 0.01f);
            var webView = new StandInWebView();
            webView.LoadUrl(InitialUrl);
            WebView = webView;
            initialized.TrySetResult(true);
        }
    }
}
