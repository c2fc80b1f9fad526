/*
 * Drives the Simul window through its own controls and checks what it shows and what it writes
 * back. Start writes a Shift_JIS station file and the registry values a start reads, then Show
 * opens the window; the tests click station radio buttons, buttons and context-menu items, then
 * check the player's URL and play state, the NavajoWhite favourite marks and the registry. All
 * tests share one registry tree and one station file, so parallel runs are turned off and each
 * test rewrites that state through Start before relying on it. Confirm answers the message boxes
 * that would otherwise block a test.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AxWMPLib;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimulPad.Tests
{
    /// <summary>
    /// The jobs of the SimulPad window, run through its own controls. The test project gives the
    /// tests a HOME of their own, so the registry and favourites file here are temporary.
    /// </summary>
    public class SimulTests
    {
        /// <summary>
        /// The window's own key, holding Left, Top, Volume and Again.
        /// </summary>
        private const string MY_KEY = @"Software\CyteVex\SimulPad";
        /// <summary>
        /// The companion's key, holding StationData (the file path) and Use; a close also writes
        /// SimulArea here.
        /// </summary>
        private const string COMPANION_KEY = @"Software\CyteVex\MuRadiko";
        /// <summary>
        /// Station indexes run 0 to 90; index 90 gets index 0's name from Name.
        /// </summary>
        private const int STATIONS = 91;

        /// <summary>
        /// Writes a station file of three companion rows (so giSimulTop is 4), then 91 (or the given
        /// number of) stations with an empty-URL row among them, and the registry values a start
        /// reads; then shows the window. The 91st station's name repeats the first's.
        /// </summary>
        private static Simul Start(string sUse, int iStations = STATIONS) {
            // The rows are name, URL and a number. The Use numbers count rows from 1 across the
            // file, so these three rows are 1 to 3 and station 0 is row 4.
            StringBuilder sb = new StringBuilder("相棒の局1,http://c.example.com/1,13\r\n相棒の局2,http://c.example.com/2,27\r\n相棒の局3,http://c.example.com/3,40\r\n");
            for (int i = 0; i < iStations; i++) {
                // The third column cycles through 70 to 80; for example i = 13 gives 70 + 2 = 72.
                sb.AppendFormat("{0},{1},{2}\r\n", Name(i), Url(i), 70 + i % 11);
                // The empty-URL row follows station 2. By the assertions it is not counted: Use 7
                // marks station 3, not this row.
                if (i == 2) {
                    sb.Append("休止中の局,,72\r\n");
                }
            }
            // The Personal folder lies under the tests' own HOME, so this file is temporary.
            string sFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "stations.csv");
            File.WriteAllText(sFile, sb.ToString(), Encoding.GetEncoding("Shift_JIS"));

            RegistryKey key = Registry.CurrentUser.CreateSubKey(MY_KEY);
            key.SetValue("Left", 10);
            key.SetValue("Top", 20);
            key.SetValue("Volume", 40);
            // Again -1 leaves nothing to reopen, so the window starts with no station chosen.
            key.SetValue("Again", -1);
            key.Close();
            key = Registry.CurrentUser.CreateSubKey(COMPANION_KEY);
            key.SetValue("StationData", sFile);
            key.SetValue("Use", sUse);
            key.Close();
            return Show();
        }

        /// <summary>Shows the window with the registry as it is now.</summary>
        private static Simul Show() {
            Simul f = new Simul();
            f.Show();
            // Lets pending window messages run before the caller looks at the controls.
            Application.DoEvents();
            return f;
        }

        private static string Name(int i) {
            return (i == STATIONS - 1) ? "みなと局0" : "みなと局" + i;
        }

        private static string Url(int i) {
            // Url(1) ends in "^1", which the window strips before playing; Url(4) ends in "^2",
            // which is played as it stands.
            return "http://s" + i + ".example.com/live" + (i == 1 ? "^1" : i == 4 ? "^2" : "");
        }

        private static RadioButton Station(Simul f, int i) {
            // Station radio buttons are named by their index.
            return (RadioButton)f.Controls[i.ToString()];
        }

        private static AxWindowsMediaPlayer Player(Simul f) {
            return (AxWindowsMediaPlayer)f.Controls["axWindowsMediaPlayer1"];
        }

        private static void Click(Simul f, string sName) {
            ((Button)f.Controls[sName]).PerformClick();
        }

        private static int[] Marked(Simul f) {
            // A favourite is shown only as a NavajoWhite background.
            return Enumerable.Range(0, STATIONS).Where(i => Station(f, i).BackColor == Color.NavajoWhite).ToArray();
        }

        private static object Value(string sKey, string sName) {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(sKey)) {
                return key.GetValue(sName);
            }
        }

        [Fact]
        public void StartListsStationsInFileOrderAndMarksFavourites() {
            // Use "2,5,7" gives rows 5 and 7, which are stations 5 - 4 = 1 and 7 - 4 = 3 once the
            // empty-URL row is skipped. Row 2 is a companion row and marks nothing.
            using (Simul f = Start("2,5,7")) {
                RadioButton[] rbs = f.Controls.OfType<RadioButton>().Where(rb => rb.Visible).ToArray();
                Assert.Equal(Enumerable.Range(0, STATIONS).Select(Name), rbs.Select(rb => rb.Text));
                Assert.Equal(new[] { 1, 3 }, Marked(f));
                Assert.Equal(10, f.Left);
                Assert.Equal(40, Player(f).settings.volume);
                Assert.DoesNotContain(rbs, rb => rb.Checked);
                Assert.Equal("", Player(f).URL);
            }
            // A first start finds no key of its own.
            Registry.CurrentUser.DeleteSubKeyTree(MY_KEY);
            using (Simul f = Show()) {
                Assert.Equal(new[] { 1, 3 }, Marked(f));
            }
            // Without the companion's key there is no station file: the window says so and closes.
            Registry.CurrentUser.DeleteSubKeyTree(COMPANION_KEY);
            Simul g = null;
            // The window shows a message box, which is answered with OK.
            Confirm("OK", () => g = Show());
            Assert.True(g.IsDisposed);
        }

        [Fact]
        public void ChoosingAStationPlaysItsUrl() {
            using (Simul f = Start("")) {
                Station(f, 1).PerformClick();
                // The "^1" suffix of Url(1) has been removed.
                Assert.Equal("http://s1.example.com/live", Player(f).URL);
                Assert.Equal(WMPLib.WMPPlayState.wmppsPlaying, Player(f).playState);
                Assert.True(f.Controls["btnNice"].Enabled);
                Assert.True(f.Controls["btnAgain"].Enabled);
                // Only a "^1" suffix is stripped.
                Station(f, 4).PerformClick();
                Assert.Equal(Url(4), Player(f).URL);
            }
        }

        [Fact]
        public void RandomPlaysOneOfTheFirst89Stations() {
            // With 10 stations the bound falls to index 9; with 91 it stays at 88.
            foreach (int iStations in new[] { STATIONS, 10 }) {
                using (Simul f = Start("", iStations)) {
                    for (int i = 0; i < 30; i++) {
                        Click(f, "btnRandom");
                        // Single also checks that exactly one station is selected.
                        int iNow = Enumerable.Range(0, iStations).Single(j => Station(f, j).Checked);
                        Assert.InRange(iNow, 0, Math.Min(88, iStations - 1));
                        Assert.Equal(Url(iNow).Replace("^1", ""), Player(f).URL);
                    }
                }
            }
        }

        [Fact]
        public void SpaceStopsAndEnterPlaysOnceEach() {
            using (Simul f = Start("")) {
                RadioButton rb = Station(f, 0);
                rb.PerformClick();
                int iChanges = 0;
                // The handler is added after the first play, so only the key presses are counted.
                Player(f).PlayStateChange += (s, e) => iChanges++;
                Action<Keys> press = k => {
                    // 0x100 is WM_KEYDOWN; PreProcessMessage sends it through the same key
                    // handling a real press would use.
                    Message msg = Message.Create(rb.Handle, 0x100, (IntPtr)k, IntPtr.Zero);
                    rb.PreProcessMessage(ref msg);
                };
                press(Keys.Space);
                press(Keys.Space);
                Assert.Equal(WMPLib.WMPPlayState.wmppsStopped, Player(f).playState);
                press(Keys.Enter);
                Assert.Equal(WMPLib.WMPPlayState.wmppsPlaying, Player(f).playState);
                // Two changes from three presses: the first Space stops play, the second raises no
                // change, and Enter plays again.
                Assert.Equal(2, iChanges);
            }
        }

        [Fact]
        public void NiceTogglesTheMark() {
            using (Simul f = Start("")) {
                Station(f, 0).PerformClick();
                Click(f, "btnNice");
                Assert.Equal(new[] { 0 }, Marked(f));
                Click(f, "btnNice");
                Assert.Empty(Marked(f));
            }
        }

        [Fact]
        public void AgainReopensTheStationAndAnyOtherCloseForgetsIt() {
            using (Simul f = Start("")) {
                Station(f, 7).PerformClick();
                Click(f, "btnAgain");
                // Again stores the chosen station's index.
                Assert.Equal(7, Value(MY_KEY, "Again"));
            }
            using (Simul f = Show()) {
                // The stored index is selected and played at the next start.
                Assert.True(Station(f, 7).Checked);
                Assert.Equal(Url(7), Player(f).URL);
                f.Close();
                // A close without Again sets the value back to -1.
                Assert.Equal(-1, Value(MY_KEY, "Again"));
            }
            using (Simul f = Show()) {
                Assert.DoesNotContain(f.Controls.OfType<RadioButton>(), rb => rb.Checked);
            }
        }

        [Fact]
        public void ClosingStoresPositionVolumeAndFavourites() {
            using (Simul f = Start("2,5,7")) {
                // Station 6 is row 6 + 4 = 10, so 10 is added to Use after 2, 5 and 7.
                Station(f, 6).PerformClick();
                Click(f, "btnNice");
                f.Left = 123;
                f.Top = 45;
                Player(f).settings.volume = 30;
                f.Close();
            }
            Assert.Equal(123, Value(MY_KEY, "Left"));
            Assert.Equal(45, Value(MY_KEY, "Top"));
            Assert.Equal(30, Value(MY_KEY, "Volume"));
            Assert.Equal("2,5,7,10", Value(COMPANION_KEY, "Use"));
            // The set bytes are at indexes 1, 3 and 6, the marked stations.
            Assert.Equal(new byte[] { 0, 1, 0, 1, 0, 0, 1, 0, 0, 0, 0 }, Value(COMPANION_KEY, "SimulArea"));
        }

        [Fact]
        public void UseWithoutCompanionPartStartsAndEachNumberIsStoredOnce() {
            using (Simul f = Start("5,9")) {
                // 5 - 4 = 1 and 9 - 4 = 5, so no companion row is needed for a start.
                Assert.Equal(new[] { 1, 5 }, Marked(f));
                f.Close();
            }
            Assert.Equal("5,9", Value(COMPANION_KEY, "Use"));
            using (Simul f = Start("1,5")) {
                f.Close();
            }
            // Row 5 already stands for station 1, so it is written only once and not added again.
            Assert.Equal("1,5", Value(COMPANION_KEY, "Use"));
        }

        /// <summary>Runs the action and answers the message box it shows with the given button.</summary>
        private static void Confirm(string sAnswer, Action act) {
            // A Forms Timer ticks on the UI thread while the message box's modal loop pumps
            // messages, so it can find and click the box.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) => {
                // Any open form other than Simul is taken to be the message box.
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(o => !(o is Simul));
                if (box != null) {
                    // Stops first so the timer does not click a later box.
                    timer.Stop();
                    box.Controls.OfType<Button>().First(b => b.Text == sAnswer).PerformClick();
                }
            };
            timer.Start();
            act();
            timer.Dispose();
        }

        [Fact]
        public void SavedFavouritesComeBackOnRestore() {
            using (Simul f = Start("")) {
                // Item 0 of the context menu saves the favourites and item 1 restores them; each
                // asks for confirmation.
                Action save = f.ContextMenuStrip.Items[0].PerformClick;
                Action restore = f.ContextMenuStrip.Items[1].PerformClick;
                // Nothing is saved yet, so nothing is restored.
                Confirm("Yes", restore);
                Assert.Empty(Marked(f));
                // The marks go 0 on, 5 on (saved as {0, 5}), 0 off, 8 on, which leaves {5, 8}.
                foreach (int i in new[] { 0, 5, 0, 8 }) {
                    Station(f, i).PerformClick();
                    Click(f, "btnNice");
                    if (i == 5) {
                        Confirm("Yes", save);
                    }
                }
                Assert.Equal(new[] { 5, 8 }, Marked(f));
                Confirm("No", restore);
                Assert.Equal(new[] { 5, 8 }, Marked(f));
                // Restoring replaces the current marks, so station 8 loses its mark.
                Confirm("Yes", restore);
                // The last station bears the first one's name, so it is marked too.
                Assert.Equal(new[] { 0, 5, STATIONS - 1 }, Marked(f));
            }
        }
    }
}
