using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;


namespace QuamevelYETax.Tests
{
    /// <summary>
    /// Answers the windows that a run opens on the test's thread, as a person would: a WinForms timer
    /// looks at each newly shown form, records what it says and hands it to the test's answer.
    /// </summary>
    public sealed class Windows : IDisposable
    {
        public readonly List<string> Texts = new List<string>();
        private readonly Timer timer = new Timer() { Interval = 300 };
        private readonly HashSet<Form> seen = new HashSet<Form>();
        private readonly Action<Form> answer;

        public Windows(Action<Form> answer = null)
        {
            this.answer = answer ?? (f => f.Close());
            timer.Tick += (s, e) => Look();
            timer.Start();
        }

        private void Look()
        {
            List<Form> open;
            try
            {
                open = Application.OpenForms.Cast<Form>().ToList();
            }
            catch (InvalidOperationException)
            {
                return; // the progress window's thread changed the list meanwhile: look again at the next tick
            }
            foreach (Form f in open)
            {
                if (f.Visible && !f.InvokeRequired)
                {
                    if (seen.Add(f))
                    {
                        Texts.Add(TextOf(f));
                        answer(f);
                    }
                }
            }
        }

        /// <summary>
        /// The title, the texts of the controls, and the message that Mono's message box draws itself.
        /// </summary>
        public static string TextOf(Form f)
        {
            FieldInfo msg = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            string all = f.Text + "\n" + (msg != null ? msg.GetValue(f) : "");
            foreach (Control c in All(f))
            {
                all += "\n" + c.Text;
                DataGridView grid = c as DataGridView;
                if (grid != null)
                {
                    foreach (DataGridViewRow row in grid.Rows)
                    {
                        all += "\n" + string.Join(" | ", row.Cells.Cast<DataGridViewCell>().Select(x => Convert.ToString(x.Value)));
                    }
                }
            }
            return all;
        }

        /// <summary>
        /// A person's answer: types fileNames into a file picker, then presses Open or OK; other windows are closed.
        /// </summary>
        public static Action<Form> Press(string fileNames = null)
        {
            return f =>
            {
                ComboBox name = All(f).OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown && c.GetType() == typeof(ComboBox));
                if (name != null && fileNames != null)
                {
                    name.Text = fileNames;
                }
                Button ok = All(f).OfType<Button>().FirstOrDefault(b => b.Text == "Open" || b.Text == "OK");
                if (ok != null)
                {
                    ok.PerformClick();
                }
                else
                {
                    f.Close();
                }
            };
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c))
                {
                    yield return d;
                }
            }
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
