// Stand-in for the outside COM interop assembly mshtml (Microsoft.mshtml, the IE document model).
// Plain stand-in: the interfaces the code casts the WebBrowser document to; the COM object implements them
// on Windows.
namespace mshtml
{
    public interface IHTMLElement
    {
    }

    public interface HTMLBody : IHTMLElement
    {
        int scrollHeight { get; }
        int scrollWidth { get; }
    }

    public interface HTMLDocument
    {
        IHTMLElement body { get; }
    }
}
