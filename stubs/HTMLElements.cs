// Stand-in for the Internet Explorer WebBrowser control: the mshtml elements of a page. FenvoNex
// tells them apart by runtime type name, so each kind it names has its own class.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using HtmlAgilityPack;

namespace mshtml
{
    public interface IHTMLElement
    {
        string innerText { get; set; }
        string innerHTML { get; set; }
        string outerHTML { get; }
        string tagName { get; }
        object getAttribute(string strAttributeName, int lFlags);
        void setAttribute(string strAttributeName, object AttributeValue, int lFlags);
        object children { get; }
        object all { get; }
        int sourceIndex { get; }
        object document { get; }
        IHTMLElement parentElement { get; }
        void click();
        void insertAdjacentHTML(string where, string html);
    }

    public interface IHTMLImgElement
    {
        string src { get; }
    }

    /// <summary>
    /// An element of any tag without a class of its own; the base of the others.
    /// </summary>
    public class HTMLGenericElementClass : IHTMLElement
    {
        internal readonly HTMLDocument owner;
        internal readonly HtmlNode node;

        internal HTMLGenericElementClass(HTMLDocument owner, HtmlNode node)
        {
            this.owner = owner;
            this.node = node;
        }

        internal static HTMLGenericElementClass Create(HTMLDocument owner, HtmlNode node)
        {
            switch (node.Name)
            {
                case "input": return new HTMLInputElementClass(owner, node);
                case "select": return new HTMLSelectElementClass(owner, node);
                case "option": return new HTMLOptionElementClass(owner, node);
                case "a": return new HTMLAnchorElementClass(owner, node);
                case "frame": return new HTMLFrameElementClass(owner, node);
                case "img": return new HTMLImgClass(owner, node);
                default: return new HTMLGenericElementClass(owner, node);
            }
        }

        public string innerText
        {
            get { return HTMLDocument.TextOf(node); }
            set { node.InnerHtml = WebUtility.HtmlEncode(value); }
        }

        public string innerHTML
        {
            get { return node.InnerHtml; }
            set { node.InnerHtml = value; }
        }

        public string outerHTML
        {
            get { return node.OuterHtml; }
        }

        public string tagName
        {
            get { return node.Name.ToUpper(); }
        }

        /// <summary>
        /// lFlags is ignored, so the lookup is always case-insensitive. The result is the markup
        /// attribute as a decoded string, or null, not the live property value the real control may
        /// give.
        /// </summary>
        public virtual object getAttribute(string strAttributeName, int lFlags)
        {
            HtmlAttribute attribute = node.Attributes[strAttributeName.ToLower()];
            return attribute == null ? null : HtmlEntity.DeEntitize(attribute.Value);
        }

        public void setAttribute(string strAttributeName, object AttributeValue, int lFlags)
        {
            node.SetAttributeValue(strAttributeName.ToLower(), Convert.ToString(AttributeValue));
        }

        public object children
        {
            get { return owner.Collect(node.ChildNodes, null); }
        }

        public object all
        {
            get { return owner.Collect(node.Descendants(), null); }
        }

        public int sourceIndex
        {
            get { return owner.SourceIndex(node); }
        }

        public object document
        {
            get { return owner; }
        }

        public IHTMLElement parentElement
        {
            get { return owner.Wrap(node.ParentNode); }
        }

        /// <summary>
        /// Raises onclick on the document's sinks, then does what the element does when clicked.
        /// </summary>
        public void click()
        {
            owner.RaiseClick(this);
            onClicked();
        }

        internal virtual void onClicked()
        {
            if (node.Name == "button" && node.GetAttributeValue("type", "submit").ToLower() == "submit") Submit();
        }

        public void insertAdjacentHTML(string where, string html)
        {
            HtmlDocument fragment = new HtmlDocument();
            fragment.LoadHtml(html);
            List<HtmlNode> nodes = new List<HtmlNode>(fragment.DocumentNode.ChildNodes);
            if (where.ToLower() == "afterbegin" || where.ToLower() == "afterend") nodes.Reverse();
            foreach (HtmlNode added in nodes)
            {
                switch (where.ToLower())
                {
                    case "beforebegin": node.ParentNode.InsertBefore(added, node); break;
                    case "afterbegin": node.PrependChild(added); break;
                    case "beforeend": node.AppendChild(added); break;
                    case "afterend": node.ParentNode.InsertAfter(added, node); break;
                    default: throw new ArgumentException("Unknown position " + where);
                }
            }
        }

        internal string Absolute(string attributeName)
        {
            string value = (string)getAttribute(attributeName, 0);
            return value == null ? null : new Uri(new Uri(owner.url), value).AbsoluteUri;
        }

        internal HtmlNode Form()
        {
            HtmlNode parent = node.ParentNode;
            while (parent != null && parent.Name != "form") parent = parent.ParentNode;
            return parent;
        }

        /// <summary>
        /// Sends the fields of the form that holds this element: GET as a query string, POST as
        /// posted bytes.
        /// </summary>
        internal void Submit()
        {
            HtmlNode form = Form();
            if (form == null) return;
            StringBuilder data = new StringBuilder();
            // Disabled fields are sent too, which a real browser skips. A multiple select sends at
            // most one option.
            foreach (HtmlNode field in form.Descendants())
            {
                string name = field.GetAttributeValue("name", null);
                string value = FieldValue(field);
                if (name == null || value == null) continue;
                if (data.Length > 0) data.Append('&');
                data.Append(Uri.EscapeDataString(name)).Append('=').Append(Uri.EscapeDataString(value).Replace("%20", "+"));
            }
            string action = new Uri(new Uri(owner.url), HtmlEntity.DeEntitize(form.GetAttributeValue("action", ""))).AbsoluteUri;
            // The enctype attribute is ignored: a POST is always sent URL-encoded, never as
            // multipart/form-data.
            if (form.GetAttributeValue("method", "get").ToLower() == "post")
            {
                owner.browser.Navigate(action, Encoding.ASCII.GetBytes(data.ToString()));
            }
            else
            {
                int query = action.IndexOf('?');
                owner.browser.Navigate((query == -1 ? action : action.Substring(0, query)) + "?" + data, null);
            }
        }

        /// <summary>
        /// What a form field sends, or null when it sends nothing.
        /// </summary>
        private string FieldValue(HtmlNode field)
        {
            HTMLGenericElementClass element = owner.Wrap(field);
            switch (field.Name)
            {
                case "input":
                    string type = ((string)element.getAttribute("type", 0)).ToLower();
                    string value = (string)element.getAttribute("value", 0);
                    // An image button sends only its name and value here. A real browser sends the
                    // click position as name.x and name.y.
                    if (type == "submit" || type == "image") return field == node ? value ?? "" : null;
                    if (type == "button" || type == "reset") return null;
                    if (type == "checkbox" || type == "radio") return field.Attributes["checked"] != null ? value ?? "on" : null;
                    return value ?? "";
                case "button":
                    return field == node ? (string)element.getAttribute("value", 0) ?? "" : null;
                case "textarea":
                    return element.innerText;
                case "select":
                    HtmlNode chosen = null;
                    foreach (HtmlNode option in field.Descendants("option"))
                    {
                        if (chosen == null || option.Attributes["selected"] != null) chosen = option;
                    }
                    if (chosen == null) return null;
                    return (string)owner.Wrap(chosen).getAttribute("value", 0) ?? owner.Wrap(chosen).innerText;
                default:
                    return null;
            }
        }
    }

    public class HTMLInputElementClass : HTMLGenericElementClass
    {
        internal HTMLInputElementClass(HTMLDocument owner, HtmlNode node) : base(owner, node)
        {
        }

        public string value
        {
            get { return (string)getAttribute("value", 0) ?? ""; }
            set { setAttribute("value", value, 0); }
        }

        /// <summary>
        /// An input without a type is a text box.
        /// </summary>
        public override object getAttribute(string strAttributeName, int lFlags)
        {
            object attribute = base.getAttribute(strAttributeName, lFlags);
            return attribute == null && strAttributeName.ToLower() == "type" ? "text" : attribute;
        }

        internal override void onClicked()
        {
            string type = ((string)getAttribute("type", 0)).ToLower();
            if (type == "submit" || type == "image")
            {
                Submit();
            }
            else if (type == "checkbox")
            {
                // This always checks the box, while a real click on a checked checkbox unchecks
                // it.
                setAttribute("checked", "checked", 0);
            }
            else if (type == "radio")
            {
                HtmlNode scope = Form() ?? node.OwnerDocument.DocumentNode;
                foreach (HtmlNode other in scope.Descendants("input"))
                {
                    if (other.GetAttributeValue("name", "") == node.GetAttributeValue("name", "")) other.Attributes.Remove("checked");
                }
                setAttribute("checked", "checked", 0);
            }
        }
    }

    public class HTMLSelectElementClass : HTMLGenericElementClass
    {
        internal HTMLSelectElementClass(HTMLDocument owner, HtmlNode node) : base(owner, node)
        {
        }

        public IHTMLElementCollection getElementsByTagName(string v)
        {
            return owner.Collect(node.Descendants(), v);
        }
    }

    public class HTMLOptionElementClass : HTMLGenericElementClass
    {
        internal HTMLOptionElementClass(HTMLDocument owner, HtmlNode node) : base(owner, node)
        {
        }

        /// <summary>
        /// Selecting an option unselects the other options of its list.
        /// </summary>
        public bool selected
        {
            get { return node.Attributes["selected"] != null; }
            set
            {
                // Clears selected on every option under the parent, even in a multiple select. In
                // that case the real control leaves the other options selected.
                if (value && node.ParentNode != null)
                {
                    foreach (HtmlNode option in node.ParentNode.Descendants("option")) option.Attributes.Remove("selected");
                }
                if (value) setAttribute("selected", "selected", 0); else node.Attributes.Remove("selected");
            }
        }
    }

    public class HTMLAnchorElementClass : HTMLGenericElementClass
    {
        internal HTMLAnchorElementClass(HTMLDocument owner, HtmlNode node) : base(owner, node)
        {
        }

        public string href
        {
            get { return Absolute("href"); }
        }

        internal override void onClicked()
        {
            if (href == null) return;
            // Only _blank opens a new window. Any other target, such as a named frame, navigates
            // this browser, unlike the real control.
            if (((string)getAttribute("target", 0) ?? "").ToLower() == "_blank")
            {
                owner.browser.OpenNewWindow(href);
            }
            else
            {
                owner.browser.Navigate(href, null);
            }
        }
    }

    public class HTMLFrameElementClass : HTMLGenericElementClass
    {
        internal HTMLFrameElementClass(HTMLDocument owner, HtmlNode node) : base(owner, node)
        {
        }

        public string src
        {
            get { return (string)getAttribute("src", 0); }
        }
    }

    public class HTMLImgClass : HTMLGenericElementClass, IHTMLImgElement
    {
        internal HTMLImgClass(HTMLDocument owner, HtmlNode node) : base(owner, node)
        {
        }

        public string src
        {
            get { return Absolute("src"); }
        }
    }
}
