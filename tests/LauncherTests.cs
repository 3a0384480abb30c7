/*
 * UI tests that point PatcherConfig.ServerUrl at a fresh TestServer, open MainForm on the test's
 * own thread and poll its controls. Between polls they pump window messages so the form's queued
 * work can run. The launcher's folder is shared with the program under test. The constructor and
 * Dispose both clear the game executables, started.log and the launchertest folder, so each test
 * starts without them. Game programs are copied in from stubs/game, and a start is observed
 * through the names found in started.log. Controls are found by name, or by position where they
 * have none, so renaming or reordering them in the forms breaks these tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Metin2Patcher.Tests
{
    /// <summary>
    /// Drives MainForm as Program starts it, on the test's thread, pumping its messages while it waits.
    /// </summary>
    public class LauncherTests : IDisposable
    {
        /// <summary>
        /// Two news items and two events, each type with one older and one newer item. Within each
        /// type the newer item comes second.
        /// </summary>
        private const string News = "[" +
            "{\"title\":\"Old news\",\"date\":\"2026-11-01\",\"content\":\"old\",\"type\":\"news\"}," +
            "{\"title\":\"New news\",\"date\":\"2026-12-01\",\"content\":\"new\",\"type\":\"news\"}," +
            "{\"title\":\"Old event\",\"date\":\"2026-10-01\",\"content\":\"old event\",\"type\":\"event\"}," +
            "{\"title\":\"New event\",\"date\":\"2026-12-02\",\"content\":\"new event\",\"type\":\"event\"}]";
        private static readonly string Folder = Application.StartupPath;
        private static readonly string StartedLog = Path.Combine(Folder, "started.log");
        private static readonly string[] GameFiles = { "1.Metin2.exe", "metin2.exe", "config.exe" };
        private readonly TestServer server = new TestServer();

        public LauncherTests()
        {
            PatcherConfig.ServerUrl = server.Url;
            Cleanup();
        }

        public void Dispose()
        {
            // The forms are copied to a list first because disposing a form removes it from
            // OpenForms during the loop. This also closes windows a test opened, such as the news
            // window or the design helper.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
            server.Dispose();
            Cleanup();
        }

        private static void Cleanup()
        {
            // File.Delete does not throw for a missing file, so cleanup works whether or not a
            // test created each one.
            foreach (string name in GameFiles.Append("started.log"))
                File.Delete(Path.Combine(Folder, name));
            if (Directory.Exists(Path.Combine(Folder, "launchertest")))
                Directory.Delete(Path.Combine(Folder, "launchertest"), true);
        }

        /// <summary>Copies a game stand-in from stubs/game into the launcher's folder under the given name.</summary>
        private static void PlaceStandIn(string standIn, string name)
        {
            // Goes four levels up from the output folder to stubs/game. File.Copy fails if the
            // target name already exists, and Cleanup prevents that.
            string stubs = Path.Combine(Folder, "..", "..", "..", "..", "stubs", "game");
            File.Copy(Path.Combine(stubs, standIn), Path.Combine(Folder, name));
        }

        private static MainForm Start()
        {
            var form = new MainForm();
            form.Show();
            return form;
        }

        /// <summary>
        /// The test thread is the form's UI thread, so only DoEvents lets queued work reach the
        /// controls. After 15 seconds the assert fails the test.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(15), "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private static Control Find(Control root, string name)
        {
            // Searches all descendants and requires exactly one match.
            return root.Controls.Find(name, true).Single();
        }

        private static string NewsContent(MainForm form)
        {
            // The content label has no name: it is the only child of the panel that scrolls it.
            return Find(form, "newsDisplayPanel").Controls[2].Controls[0].Text;
        }

        private static string StartedNames()
        {
            // Empty when the log is absent. Trim removes surrounding whitespace such as a line
            // ending, so a single recorded name compares equal.
            return File.Exists(StartedLog) ? File.ReadAllText(StartedLog).Trim() : "";
        }

        [Fact]
        public void LaunchShowsTheWindowWithPlayDisabled()
        {
            // The form is constructed but never shown. ContainsKey looks only at top-level
            // controls, not nested ones.
            using (var form = new MainForm())
            {
                Assert.Equal(PatcherConfig.WindowTitle, form.Text);
                Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
                Assert.Equal(new System.Drawing.Size(PatcherConfig.WindowWidth, PatcherConfig.WindowHeight), form.Size);
                Assert.Equal(PatcherConfig.Design.BackgroundColor, form.BackColor);
                foreach (string name in new[] { "statusLabel", "configButton", "closeButton", "minimizeButton", "newsDisplayPanel", "currentProgressBar", "totalProgressBar" })
                    Assert.True(form.Controls.ContainsKey(name), name);
                Assert.False(form.Controls["playButton"].Enabled);
                Assert.Equal(PatcherConfig.Messages.NotVerified, form.Controls["statusLabel"].Text);
            }
        }

        [Fact]
        public void NewsPanelShowsTheNewestNewsAndTheNewestEvent()
        {
            server.Routes["/api/news.php"] = System.Text.Encoding.UTF8.GetBytes(News);
            var form = Start();

            // Waits until the news request has filled the title, and only then reads the content
            // label.
            WaitFor(() => Find(form, "newsTitleLabel").Text == "News: New news");
            Assert.Equal("new", NewsContent(form));

            ((Button)form.Controls["eventsButton"]).PerformClick();
            // Switching to events happens within the click, so the title is checked without
            // waiting.
            Assert.Equal("Events: New event", Find(form, "newsTitleLabel").Text);
        }

        [Theory]
        [InlineData("[]", "No news available at the moment.")]
        [InlineData(null, "Failed to load news from server.")]
        public void NewsPanelSaysWhenThereIsNoNews(string list, string expected)
        {
            // A null list means no server at all. Nothing listens on the free port, so the request
            // fails rather than returning an empty list.
            if (list == null)
                PatcherConfig.ServerUrl = "http://localhost:" + TestServer.FreePort();
            else
                server.Routes["/api/news.php"] = System.Text.Encoding.UTF8.GetBytes(list);
            var form = Start();

            WaitFor(() => NewsContent(form) == expected);
        }

        [Fact]
        public void NewsWithAnUnreadableDateIsShownWithTheDateAsGiven()
        {
            server.Routes["/api/news.php"] = System.Text.Encoding.UTF8.GetBytes(
                "[{\"title\":\"New news\",\"date\":\"2026-12-01\",\"content\":\"new\",\"type\":\"news\"}," +
                "{\"title\":\"Undated event\",\"date\":\"\",\"content\":\"undated\",\"type\":\"event\"}]");
            var form = Start();

            // The visible news window shows the list has loaded, so the events button switches to
            // data already present.
            WaitFor(() => Application.OpenForms.OfType<NewsWindow>().Any(w => w.Visible));
            ((Button)form.Controls["eventsButton"]).PerformClick();
            Assert.Equal("Events: Undated event", Find(form, "newsTitleLabel").Text);
            // An empty date gives an empty date label, while the title and content still display.
            Assert.Equal("", Find(form, "newsDateLabel").Text);
            Assert.Equal("undated", NewsContent(form));
        }

        [Fact]
        public void NewsWindowOpensBesideTheLauncherWithACardPerItem()
        {
            server.Routes["/api/news.php"] = System.Text.Encoding.UTF8.GetBytes(News);
            var form = Start();

            WaitFor(() => Application.OpenForms.OfType<NewsWindow>().Any(w => w.Visible));
            var window = Application.OpenForms.OfType<NewsWindow>().Single();
            // The news window sits 10 pixels to the right of the launcher, with its top aligned.
            Assert.Equal(form.Right + 10, window.Left);
            Assert.Equal(form.Top, window.Top);
            var tabs = window.Controls.OfType<TabControl>().Single().TabPages;
            // Each tab's first control holds one card per item of that type, in list order. A
            // card's first control is its title.
            Assert.Equal(new[] { "Old news", "New news" }, tabs[0].Controls[0].Controls.Cast<Control>().Select(card => card.Controls[0].Text));
            Assert.Equal(new[] { "Old event", "New event" }, tabs[1].Controls[0].Controls.Cast<Control>().Select(card => card.Controls[0].Text));
        }

        [Theory]
        [InlineData("1.Metin2.exe")]
        [InlineData("metin2.exe")]
        public void PlayStartsTheGameAndClosesTheLauncher(string name)
        {
            // The same game file is placed under each accepted executable name in turn.
            PlaceStandIn("1.Metin2.exe", name);
            // Gives the check one missing file to download and verify before the test waits for
            // Play.
            server.AddFile("launchertest/client.txt", "client data");
            var form = Start();

            var play = (Button)form.Controls["playButton"];
            WaitFor(() => play.Enabled);
            play.PerformClick();

            // Passes only when started.log holds exactly the expected name. The launcher must also
            // be disposed after the click.
            WaitFor(() => StartedNames() == name);
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void SettingsStartsTheConfigToolAndKeepsTheLauncherOpen()
        {
            PlaceStandIn("config.exe", "config.exe");
            // No file list is served, so the check fails, and the settings button is clicked
            // regardless.
            var form = Start();

            ((Button)form.Controls["configButton"]).PerformClick();

            WaitFor(() => StartedNames() == "config.exe");
            Assert.True(form.Visible);
        }

        [Fact]
        public void F12OpensTheDesignHelperWithCodeForTheSelectedControl()
        {
            var form = new MainForm();
            // OnKeyDown is protected, so it is called through reflection on a form that is never
            // shown.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(form, new object[] { new KeyEventArgs(Keys.F12) });

            var helper = Application.OpenForms.OfType<DesignHelper>().Single();
            var list = helper.Controls.OfType<ListBox>().Single();
            // The list holds one item per top-level control of the form.
            Assert.Equal(form.Controls.Count, list.Items.Count);
            // Selecting the play button's entry fills the code box read below.
            list.SelectedIndex = list.Items.Cast<object>().ToList().FindIndex(item => item.ToString().StartsWith("playButton "));

            string code = helper.Controls.OfType<TextBox>().Single().Text;
            Assert.Contains("public static Point playButtonPosition => new Point(660, 400);", code);
            Assert.Contains("public static Size playButtonSize => new Size(210, 80);", code);
        }

        [Fact]
        public void DownloadProgressFromTheEngineThreadReachesTheLabels()
        {
            var form = Start();
            // Waiting for the failed check first keeps its status message from overwriting the one
            // reported below.
            WaitFor(() => Find(form, "statusLabel").Text == PatcherConfig.Messages.NoFilesOnServer);

            var report = typeof(MainForm).GetMethod("OnProgressChanged", BindingFlags.Instance | BindingFlags.NonPublic);
            // The report runs on a pool thread, as the engine's events do. Wait returns before the
            // test pumps any messages.
            System.Threading.Tasks.Task.Run(() => report.Invoke(form, new object[] { 40, 1.5, "pack/big.bin", 10L, 4L })).Wait();

            // The label shows only the file name, big.bin, without its folder.
            WaitFor(() => Find(form, "statusLabel").Text == string.Format(PatcherConfig.Messages.Downloading, "big.bin"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FailedCheckSaysWhy(bool serverReachable)
        {
            string expected = PatcherConfig.Messages.NoFilesOnServer;
            // The engine reports (false, false) in both cases. Here the listed and served texts
            // are both 12 bytes but differ in MD5, so the failure comes after a download and its
            // progress.
            if (serverReachable)
            {
                server.AddFile("launchertest/broken.txt", "served bytes", "listed bytes");
                expected = PatcherConfig.Messages.VerificationFailed;
            }
            else
            {
                PatcherConfig.ServerUrl = "http://localhost:" + TestServer.FreePort();
            }
            var form = Start();

            WaitFor(() => Find(form, "statusLabel").Text == expected);
            Assert.False(form.Controls["playButton"].Enabled);
        }
    }
}
