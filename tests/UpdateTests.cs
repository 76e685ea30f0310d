/*
 * Drives the updater's stages end to end against an HttpListener on loopback, serving a version
 * reply and a file list that each test builds itself. Each test runs in a new random temp
 * directory set as the current directory, holding a netconfig that points at the server. The
 * server thread answers from a reply table keyed by request path and records every path asked, so
 * tests can check which files were fetched. Run calls the stages in one fixed order, and tests
 * then check file contents, the tmp2 backup, exception messages and requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Update;
using Xunit;

// The updater works in the current directory, which is one for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Job 14, the update run, through the updater's classes against an update server on loopback.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        private readonly string home = Directory.GetCurrentDirectory();
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly HttpListener server = new HttpListener();
        private readonly Dictionary<string, string> replies = new Dictionary<string, string>();
        private readonly List<string> asked = new List<string>();
        private readonly string url;

        public UpdateTests()
        {
            // Port 0 lets the system pick a free port; the listener is stopped so HttpListener can
            // bind that port instead.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            server.Prefixes.Add(url);
            server.Start();
            // Background, so this thread does not keep the test process alive after the run.
            new Thread(Serve) { IsBackground = true }.Start();

            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            // The version URL maps to /ver and the list URL to /list in the reply table.
            File.WriteAllText("netconfig", "v2zsver=" + url + "ver;v2zsup=" + url + "list;");
            // Default reply with one version entry, 7, matching filever in List;
            // ReplyWithoutItemcountIsError overwrites it.
            replies["/ver"] = "itemcount=1;verno1=7;verinfo1=v7;";
        }

        public void Dispose()
        {
            server.Close();
            // The current directory goes back first, since the temp folder is still current until
            // this line.
            Directory.SetCurrentDirectory(home);
            Directory.Delete(dir, true);
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext c;
                // GetContext throws once Dispose closes the server, which ends the loop and the
                // thread.
                try { c = server.GetContext(); } catch (Exception) { return; }
                string path = c.Request.Url.AbsolutePath, body;
                // asked is filled here on the server thread while the test thread reads it.
                lock (asked) asked.Add(path);
                // Any path not in the table gets a 404 with an empty body.
                if (!replies.TryGetValue(path, out body)) { c.Response.StatusCode = 404; body = ""; }
                byte[] b = Encoding.UTF8.GetBytes(body);
                c.Response.OutputStream.Write(b, 0, b.Length);
                c.Response.Close();
            }
        }

        private static string Sha1(string s)
        {
            // Uppercase hex with dashes removed, so the 20-byte hash becomes 40 characters.
            return BitConverter.ToString(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(s))).Replace("-", "");
        }

        /// <summary> Serves name with content and lists it under lpath with the given hash. </summary>
        private void List(string lpath, params string[] nameContentHash)
        {
            // Arguments come in triples of name, content and hash, so six arguments give
            // itemcount=2.
            StringBuilder list = new StringBuilder("itemcount=" + nameContentHash.Length / 3 + ";");
            for (int i = 0; i < nameContentHash.Length; i += 3)
            {
                int id = i / 3 + 1;
                replies["/" + nameContentHash[i]] = nameContentHash[i + 1];
                // For ("a.txt", "new", h) with id 1 this adds
                // dladdr1=<url>a.txt;truename1=a.txt;lpath1=\;filever1=7;hash1=h;size1=3; size is
                // the string length, which equals the byte count for the ASCII content used here.
                list.AppendFormat("dladdr{0}={1}{2};truename{0}={2};lpath{0}={3};filever{0}=7;hash{0}={4};size{0}={5};",
                    id, url, nameContentHash[i], lpath, nameContentHash[i + 2], nameContentHash[i + 1].Length);
            }
            replies["/list"] = list.ToString();
        }

        /// <summary> The stages in the order the updater's form runs them. </summary>
        private static void Run()
        {
            updateinterface ui = new updateinterface();
            ui.connect("6");
            updatelist ul = new updatelist();
            ul.connect(false, "6", ui.verurl, ui.listurl);
            downloadlist dl = new downloadlist();
            dl.filter(ul);
            new updateaction().down(dl);
            fbupdateutil fu = new fbupdateutil();
            fu.backup(dl);
            fu.update(dl);
        }

        [Fact]
        public void ChangedFileIsReplacedAndBackedUpCurrentFileIsNotFetched()
        {
            File.WriteAllText("a.txt", "old");
            File.WriteAllText("b.txt", "same");
            List(@"\", "a.txt", "new", Sha1("new"), "b.txt", "same", Sha1("same"));

            Run();

            Assert.Equal("new", File.ReadAllText("a.txt"));
            Assert.Equal("old", File.ReadAllText(Path.Combine("tmp2", "a.txt")));
            Assert.Equal("same", File.ReadAllText("b.txt"));
            // b.txt already matches its listed hash, so the test expects it never to be requested.
            Assert.DoesNotContain("/b.txt", asked);
        }

        [Fact]
        public void WrongHashFailsAndOldFileStays()
        {
            File.WriteAllText("a.txt", "old");
            List(@"\", "a.txt", "new", Sha1("other"));

            // The listed hash is of "other", so the downloaded "new" does not match it.
            Assert.Throws<Exception>(() => Run());

            Assert.Equal("old", File.ReadAllText("a.txt"));
        }

        [Fact]
        public void FailedMoveRestoresEveryBackedUpFile()
        {
            // A folder holds the first entry's name, so moving it in fails; a.txt after it is backed up already.
            Directory.CreateDirectory("d");
            File.WriteAllText("a.txt", "old");
            List(@"\", "d", "new d", Sha1("new d"), "a.txt", "new", Sha1("new"));

            Assert.Throws<Exception>(() => Run());

            Assert.Equal("old", File.ReadAllText("a.txt"));
        }

        [Fact]
        public void EntryOutsideProgramFolderIsRefused()
        {
            // lpath \..\ points above the program folder; the test expects refusal before a.txt is
            // requested.
            List(@"\..\", "a.txt", "new", Sha1("new"));

            Assert.Contains("超出程序目录", Assert.Throws<Exception>(() => Run()).Message);
            Assert.DoesNotContain("/a.txt", asked);
        }

        [Fact]
        public void ReplyWithoutItemcountIsError()
        {
            // Same version data but with no itemcount field.
            replies["/ver"] = "verno1=7;verinfo1=v7;";

            Assert.Contains("记录数为空", Assert.Throws<Exception>(() => Run()).Message);
        }
    }
}
