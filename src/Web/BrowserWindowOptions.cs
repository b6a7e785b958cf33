/*
 * Size, position and window state for a browser window. Two presets share the origin and width:
 * Default uses the normal state, and Workflow is taller and maximized. Apply copies all five
 * values from another instance into this one.
 */
using System.Windows.Forms;

namespace QuabeLio.Web
{
    public class BrowserWindowOptions
    {
        /// <summary>
        /// Shared mutable instances: changing a property of Default or Workflow changes it for
        /// every later user.
        /// </summary>
        public static readonly BrowserWindowOptions Default = new BrowserWindowOptions
            {
                Width = 1066,
                Height = 678,
                Top = 0,
                Left = 0
            };

        public static readonly BrowserWindowOptions Workflow = new BrowserWindowOptions
        {
            Width = 1066,
            Height = 796,
            Top = 0,
            Left = 0,
            WindowState = FormWindowState.Maximized
        };

        public int Width { get; set; }
        public int Height { get; set; }
        public int Top { get; set; }
        public int Left { get; set; }
        public FormWindowState WindowState { get; set; }

        public BrowserWindowOptions()
        {
            WindowState = FormWindowState.Normal;
        }

        public void Apply(BrowserWindowOptions other)
        {
            Width = other.Width;
            Height = other.Height;
            Top = other.Top;
            Left = other.Left;
            WindowState = other.WindowState;
        }
    }
}
