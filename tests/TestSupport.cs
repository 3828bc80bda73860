/*
 * Builds configurations for local blog and FTP hosts, reaches non-public fields and methods by
 * reflection, and answers modal dialogs during tests. Dialogs holds a queue of answers and a
 * Windows Forms timer that ticks every 100 ms on the UI thread. On each tick it answers at most
 * one visible modal form with the head of the queue. A test creates Dialogs before the code that
 * shows the dialogs and disposes it afterwards to stop the timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using TravellingBlogger.API;
using Xunit;

// The program's forms share one display and one registry: run the tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TravellingBlogger.Tests
{
    /// <summary>
    /// The local hosts that .ci/hosts.sh starts, and access to the forms' own handlers.
    /// </summary>
    internal static class Hosts
    {
        public const string BlogHome = "http://127.0.0.1:8080/";

        public static BlogConfiguration Blog()
        {
            BlogConfiguration config = new BlogConfiguration();
            // The name includes Id, so configurations with different Ids get different names.
            config.Name = "Blog " + config.Id;
            config.RemoteHost = BlogHome;
            config.UserName = "tbuser";
            config.Password = "tbpass";
            config.SavePassword = true;
            config.Engine = "WordPress";
            config.BlogID = "1";
            config.RPCUrl = BlogHome + "xmlrpc.php";
            return config;
        }

        public static FTPConfiguration Ftp()
        {
            FTPConfiguration config = new FTPConfiguration();
            config.Name = "FTP " + config.Id;
            config.RemoteHost = "127.0.0.1";
            config.Port = 2121;
            config.UserName = "tbftp";
            config.Password = "tbftp";
            config.SavePassword = true;
            config.Passive = true;
            config.StartDirectory = "/";
            return config;
        }

        public static T Field<T>(object target, string name)
        {
            // Only non-public instance fields are searched; GetField returns null for an unknown
            // name, so GetValue then throws.
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public static object Call(object target, string name, params object[] args)
        {
            // GetMethod throws AmbiguousMatchException when the name is overloaded; exceptions
            // from the handler arrive wrapped in TargetInvocationException.
            return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }
    }

    /// <summary>
    /// Answers the modal dialogs the program shows, in order: an answer clicks the button or menu
    /// item with that text, and "=text" types text into the dialog's text box. Captions records
    /// the caption of each dialog answered, so a test can tell which dialogs were shown.
    /// </summary>
    internal sealed class Dialogs : IDisposable
    {
        private readonly Queue<string> _answers;
        /// <summary>
        /// This timer ticks through the message loop, so it can run inside the loop that ShowDialog
        /// starts.
        /// </summary>
        private readonly Timer _timer = new Timer();
        public readonly List<string> Captions = new List<string>();

        public Dialogs(params string[] answers)
        {
            _answers = new Queue<string>(answers);
            _timer.Interval = 100;
            _timer.Tick += Answer;
            _timer.Start();
        }

        private void Answer(object sender, EventArgs e)
        {
            // The list is copied because a click can close a form and change OpenForms mid-loop.
            foreach (Form form in new ArrayList(Application.OpenForms))
            {
                if (_answers.Count == 0 || !form.Modal || !form.Visible)
                {
                    continue;
                }
                string answer = _answers.Peek();
                if (answer.StartsWith("="))
                {
                    // The first TextBox in depth-first order is filled; if none exists yet, the
                    // answer stays queued for the next tick, and no caption is recorded.
                    Control box = Find(form, c => c is TextBox);
                    if (box != null)
                    {
                        box.Text = answer.Substring(1);
                        _answers.Dequeue();
                    }
                    return;
                }
                // Removing "&" lets "OK" match a button labelled "&OK".
                Button button = (Button)Find(form, c => c is Button && c.Text.Replace("&", "") == answer);
                MenuItem item = null;
                if (button == null && form.Menu != null)
                {
                    // Only top-level items are compared; when several match, the last one wins.
                    foreach (MenuItem m in form.Menu.MenuItems)
                    {
                        item = m.Text == answer ? m : item;
                    }
                }
                if (button != null || item != null)
                {
                    // Dequeueing before the click matters: a click that opens another modal dialog
                    // re-enters this handler, which must see the next answer.
                    _answers.Dequeue();
                    Captions.Add(form.Text);
                    if (button != null) button.PerformClick(); else item.PerformClick();
                    return;
                }
            }
        }

        private static Control Find(Control parent, Predicate<Control> match)
        {
            foreach (Control c in parent.Controls)
            {
                // Each control is tested before its children, so the first match in Controls order
                // is returned.
                Control found = match(c) ? c : Find(c, match);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public void Dispose()
        {
            _timer.Stop();
        }
    }
}
