using System.Windows.Forms;

namespace iiPipeServer
{
    /// <summary>
    /// The web page view of the mail windows.
    /// </summary>
    public class IIwebBrowser : WebBrowser
    {
    }
}
