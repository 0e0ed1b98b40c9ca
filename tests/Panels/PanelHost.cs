using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Tests.Panels
{
    /// <summary>Shows a panel in a form (under Xvfb) and reaches its parts as the user would.</summary>
    internal static class PanelHost
    {
        public static Form Show(Control panel, int width = 600, int height = 400)
        {
            var form = new Form { ClientSize = new Size(width, height), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
            panel.Location = new Point(0, 0);
            form.Controls.Add(panel);
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static T Field<T>(object owner, string name)
        {
            for (Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) return (T)f.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>Calls a control's protected On... method, as Windows Forms does for user input.</summary>
        public static void Raise(Control control, string onMethod, EventArgs e)
        {
            for (Type t = control.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(onMethod, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null);
                if (m != null) { m.Invoke(control, new object[] { e }); return; }
            }
            throw new MissingMethodException(control.GetType().Name, onMethod);
        }

        public static void PressReturn(Control box)
        {
            Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Return));
        }

        /// <summary>
        /// Arranges for the next modal dialog to be answered with the named button; returns a function giving
        /// the text of the dialog that was answered (null if none came).
        /// </summary>
        public static Func<string> AnswerNextDialog(string buttonName)
        {
            string seen = null;
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Controls.Find(buttonName, true).Length > 0);
                if (dialog == null) return;
                timer.Stop();
                Control message = dialog.Controls.Find("lblMessage", true).FirstOrDefault();
                seen = message == null ? dialog.Text : message.Text;
                ((Button)dialog.Controls.Find(buttonName, true)[0]).PerformClick();
            };
            timer.Start();
            return () => { timer.Stop(); return seen; };
        }
    }
}
