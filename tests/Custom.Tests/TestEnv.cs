using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Custom.Utils;

namespace Custom.Tests
{
    /// <summary>
    /// Test helpers: the API stand-in with the shipped data file, a pumped wait, and answers to
    /// the MessageBoxes the code under test shows.
    /// </summary>
    internal static class TestEnv
    {
        public static ApiServer.Server StartServer(out string url, string dataFile = null)
        {
            // Binding to port 0 lets the system pick a free port, which is read and released so
            // the server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // By default the server reads data.json next to the test binaries.
            var server = new ApiServer.Server(dataFile ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), port);
            server.Start();
            url = "http://127.0.0.1:" + port + "/";
            return server;
        }

        public static void UseApi(string dir, string url, string username, string password)
        {
            // Only the in-memory values are set here; nothing is written until ConfigWrapper.Save
            // is called.
            ConfigWrapper.Init(Path.Combine(dir, "config.ini"), null);
            ConfigWrapper.ConfigData.Api.Url = url;
            ConfigWrapper.ConfigData.Api.Username = username;
            ConfigWrapper.ConfigData.Api.Password = password;
        }

        /// <summary>
        /// Pumps the UI thread until the condition holds; false after the timeout.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 15000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                // DoEvents runs pending messages, so UI-thread continuations and WinForms timers
                // such as the one in Answer fire during the wait.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Runs the action, pumping until waitFor holds for the texts of the MessageBoxes shown so
        /// far; the n-th box gets the n-th answer (the last one repeats).
        /// </summary>
        public static List<string> Answer(Action action, Func<List<string>, bool> waitFor, params DialogResult[] answers)
        {
            var texts = new List<string>();
            var answered = new HashSet<Form>();
            // Reads the text from a private field of the message box form's nested type by
            // reflection; if that type or field is missing, this line throws.
            var field = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
                .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            // A WinForms timer ticks on the UI thread even inside the modal loop of a shown box,
            // so it can close boxes while the action is still blocked in MessageBox.Show.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form[] forms;
                try
                {
                    // OpenForms can change while it is enumerated; that tick is skipped and the
                    // next one tries again.
                    forms = Application.OpenForms.Cast<Form>().Where(f => field.DeclaringType.IsInstanceOfType(f) && f.Visible).ToArray();
                }
                catch (InvalidOperationException)
                {
                    return;
                }
                // answered.Add returns false for a box already handled, so each box is recorded
                // and answered only once.
                foreach (var form in forms.Where(answered.Add))
                {
                    // The answer is picked before the text is added. With Yes, Retry, Cancel: the
                    // first box gets Yes, the second Retry, the third Cancel, and a fourth gets
                    // index min(3, 2) = 2, Cancel again.
                    var answer = answers[Math.Min(texts.Count, answers.Length - 1)];
                    texts.Add((string)field.GetValue(form));
                    // Setting DialogResult closes the modal box; it is posted so it runs after
                    // this tick.
                    form.BeginInvoke((Action)(() => form.DialogResult = answer));
                }
            };
            timer.Start();
            try
            {
                action();
                // The failure message lists every box text seen, which shows where the flow went
                // another way.
                Assert(WaitFor(() => waitFor(texts)), "waited in vain, boxes: " + string.Join(" | ", texts));
            }
            finally
            {
                // Stopped in finally so a failing action leaves no timer answering boxes in later
                // tests.
                timer.Stop();
            }
            return texts;
        }

        private static void Assert(bool condition, string message)
        {
            Xunit.Assert.True(condition, message);
        }
    }
}
