using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The programs keep static state and share the current directory, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test starts in a fresh working folder; the forms it shows are closed afterwards, as a
    /// person closing them would.
    /// </summary>
    public abstract class FormTestBase : IDisposable
    {
        private List<Form> m_forms = new List<Form>();

        protected FormTestBase()
        {
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        protected static void WritePreferences(params string[] p_lines)
        {
            File.WriteAllLines("AR1100CalPreferences.txt", p_lines);
        }

        protected T Show<T>(T p_form) where T : Form
        {
            m_forms.Add(p_form);
            p_form.Show();
            Application.DoEvents();
            return p_form;
        }

        protected static T Find<T>(Form p_form, string p_name) where T : Control
        {
            return (T)p_form.Controls.Find(p_name, true)[0];
        }

        /// <summary>
        /// Runs the message loop until p_done holds or p_seconds pass.
        /// </summary>
        protected static bool PumpUntil(Func<bool> p_done, int p_seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!p_done() && watch.Elapsed.TotalSeconds < p_seconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return p_done();
        }

        public void Dispose()
        {
            foreach (Form form in m_forms)
            {
                form.Close();
            }
            Application.DoEvents();
        }
    }
}
