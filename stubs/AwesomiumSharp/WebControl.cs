// STAND-IN: this library stands for the AwesomiumSharp web browser control, which can't be had.
// A renderer is not rebuilt: WebControl is a plain empty Control that shows no page. LoadURL only
// raises BeginNavigation for the url and then LoadCompleted, so the pages that host it go on as
// after a load; Download and OpenExternalLink are never raised, since no page is shown to click.
using System;
using System.Windows.Controls;

namespace AwesomiumSharp
{
    public class UrlEventArgs : EventArgs
    {
        public UrlEventArgs(string url) { Url = url; }
        public string Url { get; private set; }
    }
    public delegate void UrlEventHandler(object sender, UrlEventArgs e);

    public class BeginNavigationEventArgs : EventArgs
    {
        public BeginNavigationEventArgs(string url) { Url = url; }
        public string Url { get; private set; }
    }
    public delegate void BeginNavigationEventHandler(object sender, BeginNavigationEventArgs e);

    public class OpenExternalLinkEventArgs : EventArgs
    {
        public OpenExternalLinkEventArgs(string url) { Url = url; }
        public string Url { get; private set; }
    }
    public delegate void OpenExternalLinkEventHandler(object sender, OpenExternalLinkEventArgs e);
}

namespace AwesomiumSharp.Windows.Controls
{
    public class WebControl : Control
    {
        public event UrlEventHandler Download;
        public event BeginNavigationEventHandler BeginNavigation;
        public event EventHandler LoadCompleted;
        public event OpenExternalLinkEventHandler OpenExternalLink;

        public void LoadURL(string url, string frameName, string username, string password)
        {
            if (BeginNavigation != null) BeginNavigation(this, new BeginNavigationEventArgs(url));
            if (LoadCompleted != null) LoadCompleted(this, EventArgs.Empty);
        }
    }
}
