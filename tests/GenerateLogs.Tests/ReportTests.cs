/*
 * Tests that the error form and ShowErrorForException post analytics events. A listener on the
 * settings' analytics address captures each posted form body, and a timer closes any message box
 * the code under test opens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using GenerateLogs.Properties;
using Ixledor.GenerateLogs;
using Ixledor.ServiceComms;
using Xunit;

namespace GenerateLogs.Tests
{
    public class ReportTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Timer closeBoxes = new Timer();

        public ReportTests()
        {
            // Listening on the same address Reporter posts to means each event reaches this
            // listener.
            listener.Prefixes.Add(Settings.Default.AnalyticsUrl);
            listener.Start();

            // A message box runs its own loop on the test's thread, which ticks this timer.
            closeBoxes.Interval = 100;
            closeBoxes.Tick += delegate
            {
                // ToList takes a copy first, because closing a form changes Application.OpenForms
                // while it is being enumerated.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    box.Close();
                }
            };
            closeBoxes.Start();
        }

        public void Dispose()
        {
            closeBoxes.Dispose();
            listener.Close();
        }

        private Task<Dictionary<string, string>> NextEvent()
        {
            // Call this before the action that posts, so the listener is already waiting for the
            // request.
            return listener.GetContextAsync().ContinueWith(received =>
            {
                HttpListenerContext context = received.Result;
                using (StreamReader reader = new StreamReader(context.Request.InputStream))
                {
                    // Not System.Web's parser: once System.Web is loaded, WCF under Mono takes itself
                    // for hosted in ASP.NET and no longer finds the client endpoint in App.config.
                    Dictionary<string, string> fields = reader.ReadToEnd().Split('&').Select(field => field.Split('='))
                        .ToDictionary(pair => pair[0], pair => Uri.UnescapeDataString(pair[1].Replace('+', ' ')));
                    context.Response.Close();
                    return fields;
                }
            });
        }

        [Fact]
        public void SendDeliversTheDescriptionOnlyWhenThereIsOne()
        {
            Task<Dictionary<string, string>> sent = NextEvent();
            ErrorReport form = new ErrorReport();
            form.Show();
            Button send = form.Controls.OfType<Button>().Single();

            // With an empty description, only the prompt box appears, and the timer closes it. No
            // request arrives and the form stays open.
            send.PerformClick();
            Assert.False(sent.IsCompleted);
            Assert.False(form.IsDisposed);

            form.Controls.OfType<TextBox>().Single().Text = "It froze & crashed";
            send.PerformClick();

            Assert.True(sent.Wait(5000));
            Assert.Equal("ErrorReport", sent.Result["category"]);
            Assert.Equal("It froze & crashed", sent.Result["label"]);
            Assert.Equal("ThistleApp", sent.Result["source"]);
            // Close on a form shown with Show disposes it.
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void ShowErrorForExceptionReportsTheErrorEvent()
        {
            Task<Dictionary<string, string>> sent = NextEvent();
            Errors err = new Errors();
            err.errorText = "Unable to save a log";
            err.errorCode = 0xCF10C002;

            Program.ShowErrorForException(err, "Test", log4net.LogManager.GetLogger(typeof(ReportTests)), new Exception("test"));

            Assert.True(sent.Wait(5000));
            Assert.Equal("Error", sent.Result["category"]);
            // 0xCF10C002 is 3473981442 in decimal, so the action is expected to carry the error
            // code as an unsigned decimal number.
            Assert.Equal("3473981442", sent.Result["action"]);
            Assert.Equal("Unable to save a log", sent.Result["label"]);
        }
    }
}
