/*
 * xUnit tests that run PelsaVia's jobs and parsers in a throwaway working folder. Each test gets a
 * fresh temporary directory as its current directory. The copied adb is given a phone folder
 * through ADB_PHONE_DIR. An HttpListener on a free loopback port answers from replies and records
 * each requested URL in asked. Steps run Init and then Execute, and must end without Error. The
 * job tests follow the normal paths, the rule tests cover empty, broken and failing input, and the
 * build test checks the compiled resources and the 32-bit flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using PelsaVia.mySystem;
using PelsaVia.thread;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A working folder as current directory holding the adb stand-in, a phone folder for it and a
    /// server on loopback. PhoneInfos is static, so it is cleared before and after each test.
    /// </summary>
    public abstract class PelsaViaTest : IDisposable
    {
        /// <summary>
        /// This is static so the download engine starts once per test run. While starting fails it
        /// stays false, and the next test instance tries again.
        /// </summary>
        private static bool engine;
        private readonly string home = Directory.GetCurrentDirectory();
        private readonly HttpListener server = new HttpListener();
        /// <summary>
        /// A fresh random folder under the system temp path for each test; Dispose deletes it and
        /// everything in it.
        /// </summary>
        protected readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        protected readonly string phone;
        protected readonly string url;
        /// <summary>
        /// Keyed by absolute path without the query. A path that is not in it gets a 404 with an
        /// empty body.
        /// </summary>
        protected readonly Dictionary<string, byte[]> replies = new Dictionary<string, byte[]>();
        /// <summary>
        /// Raw URLs, query included, in the order they arrived; Serve locks the list while adding.
        /// </summary>
        protected readonly List<string> asked = new List<string>();

        protected PelsaViaTest()
        {
            // MainWindow starts the download engine once.
            if (!engine) engine = Download.XLInitDownloadEngine();
            // Binding to port 0 lets the OS choose a free port, which is read and then released
            // for HttpListener to take.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            server.Prefixes.Add(url);
            server.Start();
            new Thread(Serve) { IsBackground = true }.Start();

            phone = Path.Combine(dir, "phone");
            Directory.CreateDirectory(phone);
            foreach (string f in new[] { "adb", "build.prop" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f), Path.Combine(dir, f));
            Environment.SetEnvironmentVariable("ADB_PHONE_DIR", phone);
            // Set last, because the copies above use absolute paths; from here on, the tests
            // address files such as data/FA relative to this folder.
            Directory.SetCurrentDirectory(dir);
            Reset();
        }

        public void Dispose()
        {
            // Closing the listener makes GetContext throw, which ends the Serve thread.
            server.Close();
            // Reset runs again so that static PhoneInfos values set by this test do not carry into
            // the next one.
            Reset();
            Directory.SetCurrentDirectory(home);
            Directory.Delete(dir, true);
        }

        private static void Reset()
        {
            // Besides clear(), these fields are set to false or empty directly, so every test
            // starts from the same state.
            PhoneInfos.clear();
            PhoneInfos.AdbClear = false;
            PhoneInfos.PhoneCondition = "";
            PhoneInfos.apkHideListString = "";
            PhoneInfos.apkgroupString = "";
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext c;
                try { c = server.GetContext(); } catch (Exception) { return; }
                // The URL is recorded before the reply, so asked also counts requests that got a
                // 404.
                lock (asked) asked.Add(c.Request.RawUrl);
                byte[] body;
                if (!replies.TryGetValue(c.Request.Url.AbsolutePath, out body)) { c.Response.StatusCode = 404; body = new byte[0]; }
                c.Response.ContentLength64 = body.Length;
                c.Response.OutputStream.Write(body, 0, body.Length);
                c.Response.Close();
            }
        }

        /// <summary> A step as TaskItem runs it: Init, then Execute; it must end without error. </summary>
        internal static void Run(ProgressItem step)
        {
            // Init must return true before Execute runs. ErrorMessage becomes the assertion
            // message when Error is set.
            Assert.True(step.Init());
            step.Execute();
            Assert.False(step.Error, step.ErrorMessage);
        }

        /// <summary> busybox on the phone, where InitEnvAction pushes it. </summary>
        protected void Busybox()
        {
            // Creates data/local/tmp/pelsavia/busybox in the phone folder, the same file the first
            // job test checks after InitEnvAction. Its content is only a marker.
            string tmp = Path.Combine(phone, "data", "local", "tmp", "pelsavia");
            Directory.CreateDirectory(tmp);
            File.WriteAllText(Path.Combine(tmp, "busybox"), "busybox");
        }

        /// <summary> Checks figures against this machine's df of the phone's data folder: total
        /// exact, free within 1% of the total (other programs write meanwhile). </summary>
        protected void AssertStorage(string total, string free)
        {
            Process p = Process.Start(new ProcessStartInfo("df", "-Pk " + Path.Combine(phone, "data")) { UseShellExecute = false, RedirectStandardOutput = true });
            // df -Pk prints a header and then one line per filesystem: field 1 is the total and
            // field 3 the free space, both in 1K blocks.
            string[] df = p.StandardOutput.ReadToEnd().Split('\n')[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            p.WaitForExit();
            long t = long.Parse(df[1]), f = long.Parse(df[3]);
            Assert.Equal(t, long.Parse(total));
            // Free space can change while the test runs, so it may be off by up to 1% of the
            // total: with t = 1,000,000, any value within 10,000 of df's figure passes.
            Assert.InRange(long.Parse(free), f - t / 100, f + t / 100);
        }

        protected static string Sha1(byte[] b)
        {
            // Uppercase hex with no separators, 40 characters long.
            return BitConverter.ToString(SHA1.Create().ComputeHash(b)).Replace("-", "");
        }

        /// <summary> A zip made with SharpZipLib from name/content pairs. </summary>
        protected static void Zip(string path, params string[] nameContent)
        {
            using (ZipOutputStream zs = new ZipOutputStream(File.Create(path)))
            {
                // Arguments alternate between entry name and content, so an odd count throws at
                // nameContent[i + 1].
                for (int i = 0; i < nameContent.Length; i += 2)
                {
                    zs.PutNextEntry(new ZipEntry(nameContent[i]));
                    byte[] b = Encoding.UTF8.GetBytes(nameContent[i + 1]);
                    zs.Write(b, 0, b.Length);
                }
            }
        }

        /// <summary> The flash package download as FlashItem2 sets it up, from the loopback server. </summary>
        internal Download FlashZip(byte[] content)
        {
            replies["/flash.zip"] = content;
            PhoneInfos.VID = "18d1";
            PhoneInfos.PID = "4e22";
            PhoneInfos.V2flashzip = url + "flash.zip";
            PhoneInfos.V2flashziphash = Sha1(content);
            // The target is data\FA\ followed by VID and PID, here data\FA\18d14e22.zip, which the
            // download tests read back.
            return new Download
            {
                url = PhoneInfos.V2flashzip,
                saveToFileName = MyPath.getDataPath() + "\\FA\\" + PhoneInfos.VID + PhoneInfos.PID + ".zip",
                sha1 = PhoneInfos.V2flashziphash
            };
        }
    }

    /// <summary>
    /// PelsaVia's jobs, on the parts that run without WPF, through its own classes.
    /// </summary>
    public class PelsaViaJobTests : PelsaViaTest
    {
        [Fact]
        public void PhoneQueryFindsPhonePreparesItAndFillsPhoneInfos()
        {
            // A busybox file in the working folder; InitEnvAction must copy it to the phone, as
            // the assert after it checks.
            File.WriteAllText("busybox", "busybox binary");
            PhoneInfos.AdbClear = true;
            PhoneInfos.VID = "18d1";

            Run(new QueryOnlinePhoneAction());
            Assert.Equal("0123456789ABCDEF", PhoneInfos.PhoneNum);
            Assert.Equal("device", PhoneInfos.PhoneCondition);

            // Flags that later steps depend on are set by hand: IsCheckVid before InitEnvAction,
            // and IsHaveBusyBox before PhoneMessageAction.
            PhoneInfos.IsCheckVid = true;
            Run(new InitEnvAction());
            Assert.Equal("busybox binary", File.ReadAllText(Path.Combine(phone, "data", "local", "tmp", "pelsavia", "busybox")));

            PhoneInfos.IsHaveBusyBox = true;
            Run(new PhoneMessageAction());
            Assert.Equal("PelsaVia Phone", PhoneInfos.Model);
            Assert.Equal("PelsaVia", PhoneInfos.Manufacturer);
            Assert.Equal("2.3.7", PhoneInfos.Version);
            // Both the phone-memory pair and the SD-card pair are checked against df of the same
            // phone data folder.
            AssertStorage(PhoneInfos.PhoneTotal, PhoneInfos.PhoneUnUsed);
            AssertStorage(PhoneInfos.SDCardTotal, PhoneInfos.SDCardUnUsed);
        }

        [Fact]
        public void StorageInquiryReadsPhoneDf()
        {
            Busybox();

            // Called directly, with no ProgressItem around it, and it fills the same PhoneInfos
            // fields.
            CheckSizeClass.Inquiry();

            AssertStorage(PhoneInfos.PhoneTotal, PhoneInfos.PhoneUnUsed);
            AssertStorage(PhoneInfos.SDCardTotal, PhoneInfos.SDCardUnUsed);
        }

        [Fact]
        public void DownloadFetchesFileWithCheckedSha1()
        {
            // Seed 1 makes the 300,000 bytes the same on every run.
            byte[] rom = new byte[300000];
            new Random(1).NextBytes(rom);
            Download d = FlashZip(rom);

            Run(d);

            Assert.Equal(rom, File.ReadAllBytes(Path.Combine("data", "FA", "18d14e22.zip")));
            // A finished download leaves Position equal to MaxValue.
            Assert.Equal(d.MaxValue, d.Position);
        }

        [Fact]
        public void ConfigLoadsFromNetconfigAndAppGroupsFromServer()
        {
            string groups = "groupcount=1;groupname1=游戏;groupid1=7;";
            replies["/apkgroup"] = Encoding.UTF8.GetBytes(groups);
            // netconfig holds name=value; pairs, with the home, app-group and report addresses
            // pointing at the loopback server.
            File.WriteAllText("netconfig", "pname=中兴 V880;v2homeurl=" + url + "home;v2apkgroup=" + url + "apkgroup;v2flashrepot=" + url + "report;");
            File.WriteAllText("systemapk.txt", "com.android.phone");

            PhoneInfos.loadconfig();
            Assert.Equal("中兴 V880", PhoneInfos.Pname);
            Assert.Equal(url + "home", PhoneInfos.V2homeurl);
            Assert.Equal(url + "report", PhoneInfos.V2flashrepot);
            Assert.Equal("com.android.phone", PhoneInfos.apkHideListString);

            // A later reply keeps the fields it doesn't name.
            Assert.True(PhoneInfos.update("v2ver=7;"));
            Assert.Equal("7", PhoneInfos.V2ver);
            Assert.Equal("中兴 V880", PhoneInfos.Pname);

            // The two asserts after this call show that the server's reply is both saved to the
            // apkgroup file and loaded into apkgroupString.
            Assert.True(PhoneInfos.netupdateapkgroup());
            Assert.Equal(groups, File.ReadAllText("apkgroup"));
            Assert.Equal(groups, PhoneInfos.apkgroupString);
        }

        [Fact]
        public void StoreRepliesAreReadByNameAndIndex()
        {
            // The group list as MyApplication reads it, the items of a group as PhoneApplicationThread
            // does; item 11 comes first, so item 1 must not be taken from it.
            string groups = "groupcount=2;groupname1=游戏;groupid1=7;groupname2=工具;groupid2=8;";
            StringBuilder items = new StringBuilder("itemcount=11;");
            for (int i = 11; i >= 1; i--)
                items.AppendFormat("itemname{0}=应用{0};itemurl{0}=http://s/{0};itemdladdr{0}=http://s/{0}.apk;itemicon{0}=http://s/{0}.png;itemtext{0}=2.1;itemsize{0}={0}MB;itemrank{0}=5;", i);

            Assert.Equal("2", MatchString.getValue(groups, "groupcount"));
            Assert.Equal("工具", MatchString.getValue(groups, "groupname2"));
            Assert.Equal("8", MatchString.getValue(groups, "groupid2"));
            Assert.Equal("11", MatchString.getValue(items.ToString(), "itemcount"));
            Assert.Equal("应用1", MatchString.getValue(items.ToString(), "itemname1"));
            Assert.Equal("http://s/1.apk", MatchString.getValue(items.ToString(), "itemdladdr1"));
            Assert.Equal("1MB", MatchString.getValue(items.ToString(), "itemsize1"));
            // The last check makes sure a two-digit index is also read from its own entry.
            Assert.Equal("http://s/11.png", MatchString.getValue(items.ToString(), "itemicon11"));
        }

        [Fact]
        public void BackupListComesFromPhoneListing()
        {
            Busybox();
            // The second name has Chinese characters, so the listing parser must keep non-ASCII
            // names.
            string[] backups = { "sys_rom_2.3.7_20240101120000", "sys_rom_2.3.7_截图" };
            foreach (string b in backups)
                Directory.CreateDirectory(Path.Combine(phone, "sdcard", "clockworkmod", "backup", b));

            // The listing BrushPhone_Backup reads.
            string line = DosCommandOutput.busyboxExec("ls -l /sdcard/clockworkmod/backup/");

            // Equal compares the arrays in order, so the parser must return the names in the order
            // the listing prints them.
            Assert.Equal(backups, MatchString.MatchBackuoList(line));
        }

        [Fact]
        public void RomZipIsCountedAndExtracted()
        {
            Zip("rom.zip", "system/app/Phone.apk", "phone apk", "system/app/Mms.apk", "mms apk",
                "META-INF/com/google/android/updater-script", "mount(\"/system\");");

            // Of the three entries, two are .apk files, and the count is 2.
            Assert.Equal(2, UnZipClass.ReadApkcount("rom.zip"));

            // Extracts under data\FA\temp, which the asserts find at dir/data/FA/temp, with
            // subfolders created from the entry paths.
            UnZipClass.UnZipFile("rom.zip", MyPath.getDataPath() + "\\FA\\temp");
            string temp = Path.Combine(dir, "data", "FA", "temp");
            Assert.Equal("phone apk", File.ReadAllText(Path.Combine(temp, "system", "app", "Phone.apk")));
            Assert.Equal("mount(\"/system\");", File.ReadAllText(Path.Combine(temp, "META-INF", "com", "google", "android", "updater-script")));
        }

        [Fact]
        public void ReportCountsInIniAndCallsCountAddress()
        {
            PhoneInfos.v2count = url + "count";
            PhoneInfos.VID = "18d1";

            FBReport.Send("Backup", "");

            string[] ini = File.ReadAllLines("PelsaVia.ini");
            Assert.Contains("COUNT=1", ini);
            // The GUID is read back from the ini to build the expected URLs; pid is empty because
            // only VID was set.
            Guid guid = Guid.Parse(ini.Single(l => l.StartsWith("GUID=")).Substring(5));
            // The first report of an installation announces it before its own.
            Assert.Equal(new[] { "InstallSystem", "Backup" }.Select(op => "/count?vid=18d1&pid=&guid=" + guid + "&count=1&opcode=" + op + "&addinfo=&channel="), asked);
        }

        [Fact]
        public void AppIconIsFetchedIntoBitmap()
        {
            // A 3×2 PNG with one red pixel at (2, 1), so both the size and a pixel can be checked
            // after the fetch.
            MemoryStream png = new MemoryStream();
            using (Bitmap b = new Bitmap(3, 2))
            {
                b.SetPixel(2, 1, Color.Red);
                b.Save(png, ImageFormat.Png);
            }
            replies["/icon.png"] = png.ToArray();
            TakeIconWeb icon = new TakeIconWeb { url = url + "icon.png" };

            Run(icon);

            Assert.Equal(new Size(3, 2), icon.bitmap.Size);
            Assert.Equal(Color.Red.ToArgb(), icon.bitmap.GetPixel(2, 1).ToArgb());
        }
    }

    /// <summary>
    /// The rules and error paths those jobs rest on.
    /// </summary>
    public class PelsaViaRuleTests : PelsaViaTest
    {
        [Fact]
        public void UnZipFileSkipsEntryLeavingItsFolder()
        {
            // If the entry's path were followed, ../evil.txt would land in data\FA; the assert
            // checks that nothing is written there.
            Zip("backup.zip", "../evil.txt", "evil");

            UnZipClass.UnZipFile("backup.zip", MyPath.getDataPath() + "\\FA\\temp");

            Assert.False(File.Exists(Path.Combine(dir, "data", "FA", "evil.txt")));
        }

        [Fact]
        public void ReadApkcountOnBrokenZipIsZero()
        {
            Zip("rom.zip", "system/app/Phone.apk", "phone apk");
            byte[] zip = File.ReadAllBytes("rom.zip");
            // Keeping only the first half cuts off the zip's central directory at the end, so the
            // archive cannot be read and the count must come back as 0 with no exception.
            File.WriteAllBytes("rom.zip", zip.Take(zip.Length / 2).ToArray());

            Assert.Equal(0, UnZipClass.ReadApkcount("rom.zip"));
        }

        [Fact]
        public void DownloadKeepsExistingFileWhoseSha1Matches()
        {
            byte[] rom = Encoding.ASCII.GetBytes("flash package");
            Directory.CreateDirectory(Path.Combine("data", "FA"));
            // The target already holds the right bytes before the download runs.
            File.WriteAllBytes(Path.Combine("data", "FA", "18d14e22.zip"), rom);
            Download d = FlashZip(rom);

            Run(d);

            // No request reached the server, yet progress is still reported as complete.
            Assert.Empty(asked);
            Assert.Equal(d.MaxValue, d.Position);
            Assert.Equal(rom, File.ReadAllBytes(Path.Combine("data", "FA", "18d14e22.zip")));
        }

        [Fact]
        public void WebPageDownloadThreadEndsOnFailedTask()
        {
            // The engine fails the task, since the server has no such file.
            Thread t = new Thread(new DownLoadProgressThread(null, url + "gone.apk", "gone", Path.Combine(dir, "gone.apk")).run);
            t.Start();

            Assert.True(t.Join(20000));
        }

        [Fact]
        public void ParsersGiveNothingOnEmptyOrShortInput()
        {
            Assert.Empty(MatchString.MatchPhoneList(""));
            // adb's header with no device lines gives an empty list.
            Assert.Empty(MatchString.MatchPhoneList("List of devices attached \r\n\r\n"));
            Assert.Empty(MatchString.MatchCapacity(""));
            // A df header followed only by an error line gives no entries.
            Assert.Empty(MatchString.MatchCapacity("Filesystem 1K-blocks Used Available Use% Mounted on\ndf: /sdcard: No such file or directory\n"));
            Assert.Equal("", MatchString.GetSize(""));
            // GetSize gives "" for empty input but "0" for an ls error.
            Assert.Equal("0", MatchString.GetSize("ls: /data/local/tmp/a.apk: No such file or directory\n"));
            // MatchBackuoList returns null, not an empty array, both for empty output and when ls
            // fails on a missing folder.
            Assert.Null(MatchString.MatchBackuoList(""));
            Assert.Null(MatchString.MatchBackuoList("ls: /sdcard/clockworkmod/backup/: No such file or directory\n"));
            Assert.Equal("", MatchString.getValue("", "itemcount"));
            // A name that is not in the text gives "" even when the text has other pairs.
            Assert.Equal("", MatchString.getValue("itemcount=0;", "itemname1"));
        }
    }

    /// <summary> The built PelsaVia.exe as Windows starts it. </summary>
    public class PelsaViaBuildTests
    {
        [Fact]
        public void ExeHoldsStartPageAndImagesAndRunsAs32Bit()
        {
            // PhoneInfos lives in PelsaVia.exe, so its assembly is the built program.
            Assembly exe = typeof(PhoneInfos).Assembly;
            List<string> names = new List<string>();
            // WPF stores compiled pages and images in PelsaVia.g.resources under lowercase,
            // percent-encoded keys, so the keys are decoded and compared in lower case.
            using (var r = new ResourceReader(exe.GetManifestResourceStream("PelsaVia.g.resources")))
                foreach (DictionaryEntry e in r) names.Add(Uri.UnescapeDataString((string)e.Key));
            // App.xaml's StartupUri and the pack paths the pages set, as WPF looks them up.
            foreach (string n in new[] { "mainwindow.baml", "pages/welcome1.baml", "brushphonepage/brush1_1.baml",
                "image/刷机STEP1/刷机-step1-7.png", "image/刷机STEP3/刷机-step3-2.png", "image/刷机STEP4/刷机-step4-2.png",
                "image/刷机STEP5/刷机-step5-2.png", "image/已连接/已链接1.png" })
                Assert.Contains(n.ToLowerInvariant(), names);
            // SP_DEVINFO_DATA.cbSize = 28 and XLDownload.dll need a 32-bit process.
            PortableExecutableKinds kind;
            ImageFileMachine machine;
            exe.ManifestModule.GetPEKind(out kind, out machine);
            // Passes when either Required32Bit or Preferred32Bit is set.
            Assert.NotEqual(0, (int)(kind & (PortableExecutableKinds.Required32Bit | PortableExecutableKinds.Preferred32Bit)));
        }
    }
}
