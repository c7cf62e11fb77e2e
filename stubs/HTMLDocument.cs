// Stand-in for the Internet Explorer WebBrowser control: the mshtml document that FenvoNex reads.
// It wraps a page parsed by HtmlAgilityPack; each element keeps one wrapper for its life.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using HtmlAgilityPack;

namespace mshtml
{
    public interface IHTMLDocument2
    {
        string url { get; }
    }

    public interface HTMLDocumentEvents2_Event
    {
    }

    /// <summary>
    /// The event sink that a connection point of the document calls.
    /// </summary>
    public interface HTMLDocumentEvents2
    {
        /// <summary>
        /// Only onclick is declared. The real HTMLDocumentEvents2 has many more events, none of
        /// which is raised here.
        /// </summary>
        bool onclick(IHTMLEventObj pEvtObj);
    }

    public interface IHTMLEventObj
    {
        IHTMLElement srcElement { get; }
    }

    public interface IHTMLElementCollection : IEnumerable
    {
        int length { get; }
        object item(object name, object index);
    }

    public class HTMLDocument : IHTMLDocument2, HTMLDocumentEvents2_Event, UCOMIConnectionPointContainer
    {
        internal readonly AxSHDocVw.AxWebBrowser browser;
        private readonly HtmlDocument page = new HtmlDocument();
        private readonly Dictionary<HtmlNode, HTMLGenericElementClass> elements = new Dictionary<HtmlNode, HTMLGenericElementClass>();
        private readonly HTMLClickConnectionPoint clickPoint;
        private readonly string address;

        public HTMLDocument(AxSHDocVw.AxWebBrowser browser, string url, string html)
        {
            this.browser = browser;
            address = url;
            clickPoint = new HTMLClickConnectionPoint(this);
            page.LoadHtml(html);
            // A renderer always has a body: text without one is shown inside one.
            if (page.DocumentNode.SelectSingleNode("//body") == null)
            {
                page.LoadHtml("<html><body>" + html + "</body></html>");
            }
        }

        public string url
        {
            get { return address; }
        }

        internal string title
        {
            get
            {
                HtmlNode titleNode = page.DocumentNode.SelectSingleNode("//title");
                return titleNode == null ? "" : HtmlEntity.DeEntitize(titleNode.InnerText).Trim();
            }
        }

        public IHTMLElementCollection all
        {
            get { return Collect(page.DocumentNode.Descendants(), null); }
        }

        public IHTMLElement body
        {
            get { return Wrap(page.DocumentNode.SelectSingleNode("//body")); }
        }

        public IHTMLElementCollection images
        {
            get { return Collect(page.DocumentNode.Descendants(), "img"); }
        }

        /// <summary>
        /// The anchors that have an href.
        /// </summary>
        public IHTMLElementCollection links
        {
            get
            {
                List<HtmlNode> anchors = new List<HtmlNode>();
                // Only a elements count here. The real links collection also holds area elements
                // that have an href.
                foreach (HtmlNode node in page.DocumentNode.Descendants("a"))
                {
                    if (node.Attributes["href"] != null) anchors.Add(node);
                }
                return Collect(anchors, null);
            }
        }

        public IHTMLElementCollection getElementsByTagName(string v)
        {
            return Collect(page.DocumentNode.Descendants(), v);
        }

        public void FindConnectionPoint(ref Guid riid, out UCOMIConnectionPoint ppCP)
        {
            // Only HTMLDocumentEvents2 is offered. Other connection points of the real document,
            // such as HTMLDocumentEvents, fail here with this COMException.
            if (riid != typeof(HTMLDocumentEvents2).GUID)
            {
                throw new COMException("No connection point for " + riid, unchecked((int)0x80040200));
            }
            ppCP = clickPoint;
        }

        public void EnumConnectionPoints(out UCOMIEnumConnectionPoints ppEnum)
        {
            // Throws here, whereas the real document enumerates its connection points.
            throw new NotImplementedException();
        }

        internal HTMLGenericElementClass Wrap(HtmlNode node)
        {
            if (node == null || node.NodeType != HtmlNodeType.Element) return null;
            HTMLGenericElementClass element;
            if (!elements.TryGetValue(node, out element))
            {
                element = HTMLGenericElementClass.Create(this, node);
                elements[node] = element;
            }
            return element;
        }

        /// <summary>
        /// The elements among nodes, in their order, whose tag is tagName (any tag when null).
        /// </summary>
        internal IHTMLElementCollection Collect(IEnumerable<HtmlNode> nodes, string tagName)
        {
            List<IHTMLElement> found = new List<IHTMLElement>();
            foreach (HtmlNode node in nodes)
            {
                if (node.NodeType == HtmlNodeType.Element
                    && (tagName == null || string.Equals(node.Name, tagName, StringComparison.OrdinalIgnoreCase)))
                {
                    found.Add(Wrap(node));
                }
            }
            return new HTMLElementCollection(found);
        }

        /// <summary>
        /// The node's position in document.all.
        /// </summary>
        internal int SourceIndex(HtmlNode node)
        {
            int index = 0;
            foreach (HtmlNode other in page.DocumentNode.Descendants())
            {
                if (other == node) return index;
                if (other.NodeType == HtmlNodeType.Element) index++;
            }
            return -1;
        }

        /// <summary>
        /// The text a reader sees: text nodes with their entities decoded, without scripts,
        /// styles and comments.
        /// </summary>
        internal static string TextOf(HtmlNode node)
        {
            // Text is joined without the line breaks that the real innerText puts between blocks
            // and at br elements, and whitespace stays as written.
            if (node.NodeType == HtmlNodeType.Text) return HtmlEntity.DeEntitize(((HtmlTextNode)node).Text);
            if (node.NodeType == HtmlNodeType.Comment || node.Name == "script" || node.Name == "style") return "";
            StringBuilder text = new StringBuilder();
            foreach (HtmlNode child in node.ChildNodes)
            {
                text.Append(TextOf(child));
            }
            return text.ToString();
        }

        internal void RaiseClick(IHTMLElement element)
        {
            clickPoint.RaiseClick(element);
        }
    }

    internal class HTMLElementCollection : IHTMLElementCollection
    {
        private readonly List<IHTMLElement> elements;

        internal HTMLElementCollection(List<IHTMLElement> elements)
        {
            this.elements = elements;
        }

        public int length
        {
            get { return elements.Count; }
        }

        /// <summary>
        /// The element at position name.
        /// </summary>
        public object item(object name, object index)
        {
            // index is ignored, and name must convert to a number. The real item also finds
            // elements by a name or id string, where this throws FormatException.
            int position = Convert.ToInt32(name);
            return position >= 0 && position < elements.Count ? elements[position] : null;
        }

        public IEnumerator GetEnumerator()
        {
            return elements.GetEnumerator();
        }
    }

    internal class HTMLEventObj : IHTMLEventObj
    {
        private readonly IHTMLElement source;

        internal HTMLEventObj(IHTMLElement source)
        {
            this.source = source;
        }

        public IHTMLElement srcElement
        {
            get { return source; }
        }
    }

    /// <summary>
    /// The document's connection point for HTMLDocumentEvents2: advised sinks get onclick.
    /// </summary>
    internal class HTMLClickConnectionPoint : UCOMIConnectionPoint
    {
        private readonly HTMLDocument container;
        private readonly Dictionary<int, HTMLDocumentEvents2> sinks = new Dictionary<int, HTMLDocumentEvents2>();
        private int nextCookie = 1;

        internal HTMLClickConnectionPoint(HTMLDocument container)
        {
            this.container = container;
        }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            pdwCookie = nextCookie++;
            sinks.Add(pdwCookie, (HTMLDocumentEvents2)pUnkSink);
        }

        public void Unadvise(int dwCookie)
        {
            sinks.Remove(dwCookie);
        }

        public void GetConnectionInterface(out Guid pIID)
        {
            pIID = typeof(HTMLDocumentEvents2).GUID;
        }

        public void GetConnectionPointContainer(out UCOMIConnectionPointContainer ppCPC)
        {
            ppCPC = container;
        }

        public void EnumConnections(out UCOMIEnumConnections ppEnum)
        {
            throw new NotImplementedException();
        }

        internal void RaiseClick(IHTMLElement element)
        {
            foreach (HTMLDocumentEvents2 sink in new List<HTMLDocumentEvents2>(sinks.Values))
            {
                sink.onclick(new HTMLEventObj(element));
            }
        }
    }
}
