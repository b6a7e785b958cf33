/*
 * Outlook button control with a click event, a tooltip and an optional image.
 */
using System;
using System.Drawing;

namespace QuabeLio
{
    public interface IOutlookButton : IOutlookControl
    {
        event EventHandler Click;
        string ToolTip { get; set; }
        Image Image { get; set; }
        bool ShowImage { get; set; }
    }
}
