/*
 * Runs SharePointStandIn.exe under mono on a free loopback port, waits until it serves pages, and
 * gives tests Get and PostBack over HTTP. An optional change to farm.xml is applied to a temporary
 * copy of the test folder, so the folder the tests run from is not modified. Dispose kills the
 * process and deletes any copy.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace SemanticSearchWebparts.Tests
{
    // Starts the stand-in SharePoint site from the tests' folder and reaches it as a browser does.
    public class SiteHost : IDisposable
    {
        private Process process;
        private string address;
        /// <summary>
        /// Path of the temporary copy, or null when no farm change was given; Dispose uses this to
        /// decide whether to delete it.
        /// </summary>
        private string copy;

        public SiteHost()
            : this(null)
        {
        }

        // Starts the site from a copy of the tests' folder whose farm.xml the given change has made.
        internal SiteHost(Action<XElement> changeFarm)
        {
            // Binding to port 0 lets the operating system pick a free port. The listener is
            // stopped at once so the site can bind that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            // CodeBase is a URI, so it is turned into a local path to find the folder that holds
            // the test assembly and its files.
            string folder = Path.GetDirectoryName(new Uri(typeof(SiteHost).Assembly.CodeBase).LocalPath);
            if (changeFarm != null)
            {
                this.copy = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    // The part of the path after the source folder is appended to the copy path,
                    // which keeps subfolders. Each target folder is created first because
                    // File.Copy does not create folders.
                    string target = this.copy + file.Substring(folder.Length);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                string farmFile = Path.Combine(this.copy, "farm.xml");
                XDocument farm = XDocument.Load(farmFile);
                changeFarm(farm.Root);
                farm.Save(farmFile);
                folder = this.copy;
            }
            // The executable path is quoted in case it contains spaces, and the port is passed as
            // the only other argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "SharePointStandIn.exe") + "\" " + port);
            start.UseShellExecute = false;
            start.WorkingDirectory = folder;
            // Standard error is redirected so that a start failure can report what the site wrote.
            start.RedirectStandardError = true;
            this.process = Process.Start(start);
            this.address = "http://127.0.0.1:" + port;

            // Polls the gallery page with up to 301 attempts and a 100 ms pause between them,
            // about 30 s in total. If the process exits first, its standard error goes into the
            // exception; after the last attempt the WebException is rethrown.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    this.Get("/_catalogs/wp/Forms/AllItems.aspx");
                    return;
                }
                catch (WebException)
                {
                    if (this.process.HasExited)
                    {
                        throw new Exception("The site did not start: " + this.process.StandardError.ReadToEnd());
                    }
                    if (tries == 300)
                    {
                        throw;
                    }
                    Thread.Sleep(100);
                }
            }
        }

        public string Get(string path)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                // The path is appended directly to the address, so it must start with a slash.
                return client.DownloadString(this.address + path);
            }
        }

        // Posts the page's form back with its hidden fields and the given names and values, as the browser does.
        public string PostBack(string path, params string[] namesAndValues)
        {
            // Hidden field values come from a fresh GET of the same path. They are matched only
            // when the attributes appear in the order name, id, value.
            string page = this.Get(path);
            NameValueCollection form = new NameValueCollection();
            foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
            {
                form[hidden.Groups[1].Value] = WebUtility.HtmlDecode(hidden.Groups[2].Value);
            }
            // namesAndValues alternates names and values. Add appends to a name that already has a
            // value, where the indexer above replaces it.
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                form.Add(namesAndValues[i], namesAndValues[i + 1]);
            }
            // The form action is HTML-decoded and resolved against the page URL, so a relative
            // action posts to the right address.
            string action = WebUtility.HtmlDecode(Regex.Match(page, "<form method=\"post\" action=\"([^\"]*)\"").Groups[1].Value);
            using (WebClient client = new WebClient())
            {
                return Encoding.UTF8.GetString(client.UploadValues(new Uri(new Uri(this.address + path), action), form));
            }
        }

        public void Dispose()
        {
            // The process is killed and awaited so it has ended before the copied folder it ran
            // from is deleted.
            this.process.Kill();
            this.process.WaitForExit();
            if (this.copy != null)
            {
                Directory.Delete(this.copy, true);
            }
        }
    }
}
