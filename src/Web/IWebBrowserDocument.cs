/*
 * Loaded browser document: its URL and lookup of HTML elements by id.
 */
using System;
using System.Windows.Forms;

namespace QuabeLio.Web
{
    public interface IWebBrowserDocument
    {
        Uri Url { get; }

        HtmlElement GetElementById(string id);

    }
}
