/*
 * Shows a control on a form and feeds it mouse and key events by calling its protected handlers
 * through reflection. Mouse also moves the real pointer, which is shared state, so the assembly
 * attribute stops xUnit from running tests in parallel.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using BinEditor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BinEditor.Tests
{
    /// <summary>
    /// Puts a control on a shown form and drives it as a user's mouse and keys would.
    /// </summary>
    static class Host
    {
        public static Form Show(Control c)
        {
            Form f = new Form();
            f.ClientSize = new Size(c.Width + 16, c.Height);
            f.Controls.Add(c);
            f.Show();
            Application.DoEvents();
            return f;
        }

        public static T Part<T>(object o, string name)
        {
            // GetField returns null for a renamed field, and the cast call then throws
            // NullReferenceException.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        static void Raise(Control c, string method, EventArgs e)
        {
            // Finds the protected handler whose one parameter has e's exact type, so
            // MouseEventArgs reaches OnMouseDown and KeyEventArgs reaches OnKeyDown without any
            // Windows message.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null)
                .Invoke(c, new object[] { e });
        }

        /// <summary>
        /// Moves the pointer to p (grid coordinates) and raises OnMouseDown, OnMouseMove or OnMouseUp.
        /// </summary>
        public static void Mouse(Grid g, Point p, string what, MouseButtons b)
        {
            // The pointer is moved as well, so code reading Cursor.Position sees the same point as
            // the event.
            Cursor.Position = g.PointToScreen(p);
            Raise(g, what, new MouseEventArgs(b, 1, p.X, p.Y, 0));
        }

        public static Point Center(Grid g, Cell c)
        {
            Rectangle r = g.GetCellRect(c);
            // Integer halves: a 24x20 cell at (48, 0) gives (60, 10).
            return new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
        }

        public static void Click(Grid g, Cell c, MouseButtons b = MouseButtons.Left)
        {
            Mouse(g, Center(g, c), "OnMouseDown", b);
            Mouse(g, Center(g, c), "OnMouseUp", b);
        }

        public static void Keys(Grid g, params Keys[] keys)
        {
            // Each key raises only OnKeyDown; no KeyPress or KeyUp follows.
            foreach (Keys k in keys)
                Raise(g, "OnKeyDown", new KeyEventArgs(k));
        }
    }
}
