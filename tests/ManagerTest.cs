using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using ApplicationConfigurationManager;

namespace Tests
{
    /// <summary>
    /// Opens the configuration manager's window on a folder of its own, as the start does, and
    /// works its pages through their controls; modal dialogs are answered from a timer.
    /// </summary>
    public abstract class ManagerTest : IDisposable
    {
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "acm-" + Guid.NewGuid().ToString("N"));
        protected Form Window;
        protected CustomizationPageControl Customization;
        protected ResourcesPageControl Resources;

        protected ManagerTest()
        {
            // An add-in archive made as beldatro makes one (zip -no-root).
            string addin = Path.Combine(Dir, "addin-source");
            Directory.CreateDirectory(addin);
            Directory.CreateDirectory(Path.Combine(Dir, "addins"));
            File.WriteAllText(Path.Combine(addin, "AddIns.xml"), "<AddIns><button id='btnA' caption='Button A'/><button id='btnB' caption='Button B'/><extension id='extA' caption='Extension A'/><extension id='extB'/></AddIns>");
            ESRI.ArcGIS.Utilities.Compression.ZipArchive.Zip(Path.Combine(Dir, "addins", "tools.zip"), addin, true);
        }

        public void Dispose()
        {
            // Answers left waiting by a failed test must not answer the next test's dialogs.
            _answers.ForEach(t => t.Dispose());
            if (Window != null && !Window.IsDisposed)
                Window.Close();
            Directory.Delete(Dir, true);
        }

        protected void Open(string configuration = null, string connections = null)
        {
            if (configuration != null)
                File.WriteAllText(Path.Combine(Dir, "Configuration.xml"), configuration);
            if (connections != null)
                File.WriteAllText(Path.Combine(Dir, "Connections.xml"), connections);
            Window = Program.CreateMainForm(Dir);
            Window.Show();
            Application.DoEvents();
            Customization = All<CustomizationPageControl>(Window).Single();
            Resources = All<ResourcesPageControl>(Window).Single();
        }

        /// <summary>Closes the window and reads back what it wrote into the folder.</summary>
        protected XmlDocument Saved(string file = "Configuration.xml")
        {
            Window.Close();
            XmlDocument document = new XmlDocument();
            document.Load(Path.Combine(Dir, file));
            return document;
        }

        protected static List<T> All<T>(Control root) where T : Control
        {
            List<T> found = new List<T>();
            foreach (Control child in root.Controls)
            {
                if (child is T)
                    found.Add((T)child);
                found.AddRange(All<T>(child));
            }
            return found;
        }

        protected static T Named<T>(Control root, string name) where T : Control
        {
            return All<T>(root).Single(c => c.Name == name);
        }

        /// <summary>Calls a control's protected On... method, as the user's action would.</summary>
        protected static void Raise(Control control, string method, EventArgs e)
        {
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        protected static void ClickLink(LinkLabel link)
        {
            Raise(link, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(link.Links[0]));
        }

        /// <summary>
        /// Answers the next modal form that matches, from a timer that runs inside its modal loop;
        /// a failure in the answer closes the form and is thrown by Rethrow.
        /// </summary>
        protected void Answer(Func<Form, bool> match, Action<Form> answer)
        {
            Timer timer = new Timer { Interval = 50 };
            _answers.Add(timer);
            timer.Tick += delegate
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && match(f));
                if (form == null)
                    return;
                timer.Dispose();
                try
                {
                    answer(form);
                }
                catch (Exception e)
                {
                    _answerFailure = e;
                    form.Close();
                }
            };
            timer.Start();
        }

        private Exception _answerFailure;
        private readonly List<Timer> _answers = new List<Timer>();

        protected void Rethrow()
        {
            if (_answerFailure != null)
                throw new Exception("The dialog's answer failed", _answerFailure);
        }

        protected void Answer<TForm>(Action<TForm> answer) where TForm : Form
        {
            Answer(f => f is TForm, f => answer((TForm)f));
        }

        /// <summary>Answers the next message box with the button of that text.</summary>
        protected void AnswerMessage(string button)
        {
            Answer(f => f.GetType().Name == "MessageBoxForm", f => Press(f, button));
        }

        protected static void Press(Form form, string button)
        {
            All<Button>(form).Single(b => b.Text == button).PerformClick();
        }

        protected static void Choose(ComboBox box, string text)
        {
            box.SelectedIndex = box.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf(text);
        }

        protected static void Pick(ListBox list, params string[] texts)
        {
            for (int i = 0; i < list.Items.Count; i++)
                list.SetSelected(i, texts.Contains(list.Items[i].ToString()));
        }
    }
}
