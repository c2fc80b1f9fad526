/*
 * Shows a window of station radio buttons and plays the chosen station's URL in a Windows Media
 * Player control. The station list is a comma-separated file whose path comes from another
 * application's registry key, which also holds the stored marks. Simul_Shown fills the parallel
 * arrays rbStation, aryUrl and giArea, all indexed by button number, before any handler uses them.
 * A mark lives in its button's BackColor: NavajoWhite when marked, Cornsilk otherwise; gNice only
 * feeds Mark, which paints those colours. Simul_FormClosing turns the colours back into numbers
 * and area flags for the other key, and saves window, volume and last-station settings under this
 * program's key.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace SimulPad
{
    public class Simul : Form
    {
        private System.ComponentModel.IContainer components = null;
        private AxWMPLib.AxWindowsMediaPlayer axWindowsMediaPlayer1;
        private System.Windows.Forms.Button btnRandom;
        private System.Windows.Forms.Button btnNice;
        private System.Windows.Forms.Button btnAgain;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem 保存ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 復元ToolStripMenuItem;
        private System.Windows.Forms.RadioButton radioButton1;

        /// <summary>
        /// Used only by the save and restore menu items, which write and read station names joined
        /// by commas in Shift_JIS.
        /// </summary>
        private string NICE_DATA = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"CyteVex\SimulPad\Nice001.dat");

        /// <summary>
        /// Layout of the station buttons: rows are HEIGHT apart from MARGIN_Y down, LINE rows per
        /// column, and each new column moves right by 214, which is WIDTH plus MARGIN_X (194 + 20).
        /// </summary>
        private const int MARGIN_X = 20;
        private const int MARGIN_Y = 10;
        private const int HEIGHT = 18;
        private const int WIDTH = 194;
        private const int LINE = 28;
        private string sMyRegKey = @"Software\CyteVex\SimulPad";
        private string sMuRadikoKey = @"Software\CyteVex\MuRadiko";

        private string gsStore = "";
        /// <summary>
        /// Mark flag per button index, 1 when marked; this array, giArea and rbStation all hold 100
        /// entries, so button indexes run from 0 to 99.
        /// </summary>
        private int[] gNice = new int[100];
        /// <summary>
        /// Area code from each line's third field; closing subtracts SIMUL_AREA_SHIFT from it to
        /// index an 11-byte array, so only codes 70 to 80 fit.
        /// </summary>
        private int[] giArea = new int[100];

        /// <summary>
        /// Follows the player's Playing and Stopped states and decides whether Space or Enter acts.
        /// </summary>
        private bool bPlay;
        /// <summary>
        /// Set only by btnAgain; it decides whether closing stores giNow or -1 as "Again".
        /// </summary>
        private bool gbAgain;
        /// <summary>
        /// Index of the selected button, or -1 when no station has been chosen.
        /// </summary>
        private int giNow = -1;
        System.Collections.ArrayList aryUrl = new System.Collections.ArrayList();
        RadioButton[] rbStation;
        /// <summary>
        /// Number of buttons built so far, which is also the next free index.
        /// </summary>
        private int giId;

        private const int SIMUL_AREA_SHIFT = 70;
        private string SIMUL_DATA = "";
        /// <summary>
        /// Starts at 1 and gains 1 for each leading line skipped before the first area-70 line.
        /// With three such lines it becomes 4, and button 0 is stored as number 4.
        /// </summary>
        private int giSimulTop = 1;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed controls only; the station buttons are added in Simul_Shown. btnNice
        /// and btnAgain start disabled until a station is picked.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Simul));
            this.btnRandom = new System.Windows.Forms.Button();
            this.btnNice = new System.Windows.Forms.Button();
            this.btnAgain = new System.Windows.Forms.Button();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.保存ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.復元ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.axWindowsMediaPlayer1 = new AxWMPLib.AxWindowsMediaPlayer();
            this.contextMenuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.axWindowsMediaPlayer1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnRandom
            // 
            this.btnRandom.Location = new System.Drawing.Point(702, 423);
            this.btnRandom.Name = "btnRandom";
            this.btnRandom.Size = new System.Drawing.Size(158, 47);
            this.btnRandom.TabIndex = 0;
            this.btnRandom.Text = "おすすめ";
            this.btnRandom.UseVisualStyleBackColor = true;
            this.btnRandom.Click += new System.EventHandler(this.btnRandom_Click);
            // 
            // btnNice
            // 
            this.btnNice.Enabled = false;
            this.btnNice.Location = new System.Drawing.Point(702, 370);
            this.btnNice.Name = "btnNice";
            this.btnNice.Size = new System.Drawing.Size(158, 47);
            this.btnNice.TabIndex = 102;
            this.btnNice.Text = "いいね！";
            this.btnNice.UseVisualStyleBackColor = true;
            this.btnNice.Click += new System.EventHandler(this.btnNice_Click);
            // 
            // btnAgain
            // 
            this.btnAgain.Enabled = false;
            this.btnAgain.Location = new System.Drawing.Point(702, 317);
            this.btnAgain.Name = "btnAgain";
            this.btnAgain.Size = new System.Drawing.Size(158, 47);
            this.btnAgain.TabIndex = 103;
            this.btnAgain.Text = "またね…";
            this.btnAgain.UseVisualStyleBackColor = true;
            this.btnAgain.Click += new System.EventHandler(this.btnAgain_Click);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.保存ToolStripMenuItem,
            this.復元ToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(101, 48);
            // 
            // 保存ToolStripMenuItem
            // 
            this.保存ToolStripMenuItem.Name = "保存ToolStripMenuItem";
            this.保存ToolStripMenuItem.Size = new System.Drawing.Size(100, 22);
            this.保存ToolStripMenuItem.Text = "保存";
            this.保存ToolStripMenuItem.Click += new System.EventHandler(this.保存ToolStripMenuItem_Click);
            // 
            // 復元ToolStripMenuItem
            // 
            this.復元ToolStripMenuItem.Name = "復元ToolStripMenuItem";
            this.復元ToolStripMenuItem.Size = new System.Drawing.Size(100, 22);
            this.復元ToolStripMenuItem.Text = "復元";
            this.復元ToolStripMenuItem.Click += new System.EventHandler(this.復元ToolStripMenuItem_Click);
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Enabled = false;
            this.radioButton1.Font = new System.Drawing.Font("MS UI Gothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.radioButton1.Location = new System.Drawing.Point(702, 264);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(84, 15);
            this.radioButton1.TabIndex = 104;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "radioButton1";
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.Visible = false;
            // 
            // axWindowsMediaPlayer1
            // 
            this.axWindowsMediaPlayer1.Enabled = true;
            this.axWindowsMediaPlayer1.Location = new System.Drawing.Point(702, 481);
            this.axWindowsMediaPlayer1.Name = "axWindowsMediaPlayer1";
            this.axWindowsMediaPlayer1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axWindowsMediaPlayer1.OcxState")));
            this.axWindowsMediaPlayer1.Size = new System.Drawing.Size(158, 33);
            this.axWindowsMediaPlayer1.TabIndex = 101;
            this.axWindowsMediaPlayer1.PlayStateChange += new AxWMPLib._WMPOCXEvents_PlayStateChangeEventHandler(this.axWindowsMediaPlayer1_PlayStateChange);
            // 
            // Simul
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Cornsilk;
            this.ClientSize = new System.Drawing.Size(872, 529);
            this.ContextMenuStrip = this.contextMenuStrip1;
            this.Controls.Add(this.btnAgain);
            this.Controls.Add(this.btnNice);
            this.Controls.Add(this.btnRandom);
            this.Controls.Add(this.axWindowsMediaPlayer1);
            this.Controls.Add(this.radioButton1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Simul";
            this.Text = "さいまるぱっど  Ver. 3.1.0 R2.0";
            this.Shown += new System.EventHandler(this.Simul_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Simul_FormClosing);
            this.contextMenuStrip1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.axWindowsMediaPlayer1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
   
        public Simul()
        {
            InitializeComponent();
        }

/// <summary>
/// Runs once the window is shown: it restores settings, builds the station buttons, applies the
/// stored marks and resumes the last station.
/// </summary>
private void Simul_Shown(object sender, System.EventArgs e) {
            Microsoft.Win32.RegistryKey RegKey
            = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(this.sMyRegKey);
            // Window position, volume and last station all come from this key, each read as an
            // int. On the first start the key is new and each keeps its current value.
            this.Left = (int)RegKey.GetValue("Left", this.Left);
            this.Top = (int)RegKey.GetValue("Top", this.Top);
            this.axWindowsMediaPlayer1.settings.volume = (int)RegKey.GetValue("Volume", this.axWindowsMediaPlayer1.settings.volume);
            // Stays -1 unless the last close came through btnAgain.
            giNow = (int)RegKey.GetValue("Again", giNow);
            RegKey.Close();

            string sStore = "";
            string sRadiko = "";
            Microsoft.Win32.RegistryKey regKey;
            try {
                // The companion app's key may be absent. The catch leaves sStore and sRadiko
                // empty, and SIMUL_DATA then stays empty: the window says so and closes.
                regKey = Registry.CurrentUser.OpenSubKey(this.sMuRadikoKey);
                sStore = (string)regKey.GetValue("Use");
                sRadiko = (string)regKey.GetValue("StationData");
                regKey.Close();
            }catch {                 
           }


            if (sRadiko != "" && sRadiko != null) {
                SIMUL_DATA = sRadiko;
            } else {
                MessageBox.Show("局データが見つかりません。", "さいまるぱっど", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                // Closing here still raises Simul_FormClosing, which writes Left, Top, Volume, an
                // Again of -1, an empty Use and an all-zero SimulArea.
                Close();
                return;
            }

            this.axWindowsMediaPlayer1.uiMode = "mini";
            rbStation = new RadioButton[100];

            int iLine = 0;
            int iLoc_x = MARGIN_X;
            // Each line holds a name, a URL and an area code, separated by commas.
            StreamReader sr = new StreamReader(SIMUL_DATA, Encoding.GetEncoding("Shift_JIS"));
            bool bTop = true;
            while(sr.Peek() > -1) {
                string sLine = sr.ReadLine();
                string[] sItems = sLine.Split(',');
                // sItems[2] is read before bTop, so every line needs at least three fields. After
                // the first area-70 line, every later line counts as a station whatever its area.
                if (sItems[2] != "70" && bTop) {
                    giSimulTop += 1;
                } else {
                    bTop = false;
                    // Lines with an empty name or URL take no index.
                    if (sItems[0] != "" && sItems[1] != "") {
                        aryUrl.Add(sItems[1]);
                        giArea[giId] = int.Parse(sItems[2]);
                        rbStation[giId] = new RadioButton();
                        // The index goes into Name so the shared CheckedChanged handler can parse
                        // it back.
                        rbStation[giId].Name = giId.ToString();
                        rbStation[giId].Text = sItems[0];
                        rbStation[giId].Font = new System.Drawing.Font("ＭＳ Ｐゴシック", 8.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
                        rbStation[giId].Left = iLoc_x;
                        rbStation[giId].Top = iLine * HEIGHT + MARGIN_Y;
                        rbStation[giId].Width = WIDTH;
                        rbStation[giId].Height = HEIGHT;
                        iLine++;
                        // After 28 buttons the column is full: the 29th goes to x 234 and back to
                        // top 10, and button 27 sits at 27 × 18 + 10 = 496.
                        if (iLine % LINE == 0) {
                            iLoc_x += 214;
                            iLine = 0;
                        }
                        Controls.Add(rbStation[giId]);
                        rbStation[giId].CheckedChanged += new System.EventHandler(this.rbStation_CheckedChanged);
                        giId++;
                    }
                }
            }
            sr.Close();

            if (sStore != "" && sStore != null) {
                int i = 0;
                string[] sa = sStore.Split(',');
                // Each number k at or above giSimulTop marks button k − giSimulTop, so with
                // giSimulTop 4, "2,5,7" sets gNice[1] and gNice[3]. Smaller numbers are only
                // counted in i.
                for (int j = 0; j < sa.Length; j++) {
                    int k = int.Parse(sa[j]);
                    if (k < giSimulTop) {
                        i++;
                        continue;
                    }
                    gNice[k - giSimulTop] = 1;
                }
                gsStore = sStore;
                // This cuts the stored string back to the companion's part, so closing can append
                // the current marks. For example, "2,5,7" with giSimulTop 4 gives i=1, and the cut
                // before "5" leaves "2". With no companion number, nothing is left.
                if (i < sa.Length) {
                    gsStore = sStore.Remove(Math.Max(sStore.IndexOf(sa[i]) - 1, 0));
                }
            }
            // From here on, the BackColor that Mark paints is the mark state that btnNice, closing
            // and save read.
            Mark();


            if (giNow != -1) {
                // giNow comes from "Again" and must be below giId. Setting Checked raises
                // rbStation_CheckedChanged.
                rbStation[giNow].Checked = true;
                this.My_Play(aryUrl[giNow].ToString());
                this.btnNice.Enabled = true;
                this.btnAgain.Enabled = true;
                bPlay = true;
            }
}

        /// <summary>
        /// Shared by every station button and raised both when one is unchecked and when one is
        /// checked; only the newly checked one acts.
        /// </summary>
        private void rbStation_CheckedChanged(object sender, System.EventArgs e) {
            RadioButton rb = sender as RadioButton;
            if (rb.Checked) {
                giNow = int.Parse(rb.Name);
                this.My_Play(aryUrl[giNow].ToString());
                this.btnNice.Enabled = true;
                this.btnAgain.Enabled = true;
                bPlay = true;
            }
        }

        private void My_Play(string sUrl) {

            // A "^" suffix is stripped only when it is exactly "1": "url^1" plays "url", while
            // "url^2" or a URL with two carets is passed whole.
            string[] sPlays = sUrl.Split('^');
            if (sPlays.Length == 2 && sPlays[1] == "1") {
                sUrl = sPlays[0];
            }

            this.axWindowsMediaPlayer1.URL = sUrl;
        }

        private void btnRandom_Click(object sender, System.EventArgs e) {
            Random r = new Random(System.Environment.TickCount);
            // The pick is drawn only from the first 89 buttons, or from all of them when there are
            // fewer. PerformClick raises CheckedChanged, which starts playback.
            rbStation[r.Next(Math.Min(89, giId))].PerformClick();
        }

        /// <summary>
        /// While bPlay is set, Space stops playback; while it is clear, Enter starts it. Returning
        /// true keeps the key from the focused control, and any other key gets normal handling.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            if (keyData == Keys.Space && bPlay) {
                axWindowsMediaPlayer1.Ctlcontrols.stop();
                return true;
            }else if (keyData == Keys.Enter && !bPlay) {
                axWindowsMediaPlayer1.Ctlcontrols.play();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Only Playing and Stopped change bPlay, so after a pause bPlay stays true and Space still
        /// works as stop.
        /// </summary>
        private void axWindowsMediaPlayer1_PlayStateChange(object sender, AxWMPLib._WMPOCXEvents_PlayStateChangeEvent e) {
            switch (axWindowsMediaPlayer1.playState) {
                case WMPLib.WMPPlayState.wmppsPlaying:
                    bPlay = true;
                    break;
                case WMPLib.WMPPlayState.wmppsStopped:
                    bPlay = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Overwrites every button's colour from gNice, so any mark toggled with btnNice but absent
        /// from gNice is cleared.
        /// </summary>
        private void Mark() {
            for (int iCount = 0; iCount < giId; iCount++) {
                if (gNice[iCount] == 1) {
                    rbStation[iCount].BackColor = Color.NavajoWhite;
                } else {
                    rbStation[iCount].BackColor = Color.Cornsilk;
                }
            }
        }

        private void Simul_FormClosing(object sender, FormClosingEventArgs e) {
            Microsoft.Win32.RegistryKey RegKey
            = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(this.sMyRegKey);
            // A minimized window reports off-screen coordinates, so position is kept only when it
            // is not minimized.
            if (this.WindowState != FormWindowState.Minimized) {
                RegKey.SetValue("Left", this.Left);
                RegKey.SetValue("Top", this.Top);
            }

            byte[] bSimulArea = new byte[11];
            for (int iCount = 0; iCount < giId; iCount++) {
                if (rbStation[iCount].BackColor == Color.NavajoWhite) {
                    if (gsStore != "") {
                        gsStore += ",";
                    }
                    // Index plus giSimulTop is the inverse of the k − giSimulTop step in
                    // Simul_Shown, appended after the companion part left in gsStore.
                    gsStore += (iCount + giSimulTop).ToString();
                    // Each marked button sets byte area − 70, so area 73 sets byte 3.
                    bSimulArea[giArea[iCount] - SIMUL_AREA_SHIFT] = 1;
                }
            }

            RegKey.SetValue("Volume", this.axWindowsMediaPlayer1.settings.volume);
            // The index is kept only after btnAgain; otherwise -1 means the next start plays
            // nothing.
            RegKey.SetValue("Again", gbAgain ? giNow : -1);

            RegKey.Close();
           
            Microsoft.Win32.RegistryKey regKey
            = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(sMuRadikoKey);
            regKey.SetValue("Use", gsStore);
            regKey.SetValue("SimulArea", bSimulArea);
            regKey.Close();

        }

        /// <summary>
        /// The button is enabled only after a station is selected, so giNow is a valid index. The
        /// toggle lives only in the colour until closing or save.
        /// </summary>
        private void btnNice_Click(object sender, System.EventArgs e) {
            if (rbStation[giNow].BackColor == Color.NavajoWhite) {
                rbStation[giNow].BackColor = Color.Cornsilk;
            } else {
                rbStation[giNow].BackColor = Color.NavajoWhite;
            }
        }

        private void btnAgain_Click(object sender, System.EventArgs e) {
             // The flag must be set before Close, because Simul_FormClosing reads it.
             gbAgain = true;
             Close();
        }

        /// <summary>
        /// Saves station names rather than numbers, so a restore matches by button text.
        /// </summary>
        private void 保存ToolStripMenuItem_Click(object sender, EventArgs e) {
            DialogResult dr = MessageBox.Show("いいね！を保存しますか？", "さいまるぱっど", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
            if (dr == DialogResult.Yes) {
                string sStore = "";
                for (int iCount = 0; iCount < giId; iCount++) {
                    if (rbStation[iCount].BackColor == Color.NavajoWhite) {
                        if (sStore != "") {
                            sStore += ",";
                        }
                        sStore += rbStation[iCount].Text;
                    }
                }
                // Creates the folder on first save; an existing folder is left as is.
                Directory.CreateDirectory(Path.GetDirectoryName(NICE_DATA));
                File.WriteAllText(NICE_DATA, sStore, Encoding.GetEncoding("Shift_JIS"));
            }
        }

        /// <summary>
        /// Clears gNice, flags every button whose text equals a saved name, then repaints,
        /// replacing all current marks. With an empty file, gNice keeps its values and Mark still
        /// repaints from them.
        /// </summary>
        private void 復元ToolStripMenuItem_Click(object sender, EventArgs e) {
            DialogResult dr = MessageBox.Show("いいね！を復元しますか？", "さいまるぱっど", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
            if (dr == DialogResult.Yes) {
                string sStore = "";
                // Before anything is saved there is no file, and nothing is restored.
                if (!File.Exists(NICE_DATA)) {
                    return;
                }
                StreamReader sr = new StreamReader(NICE_DATA, Encoding.GetEncoding("Shift_JIS"));
                sStore = sr.ReadToEnd();
                sr.Close();
                if (sStore != "" && sStore != null) {
                    string[] sNames = sStore.Split(',');
                    for (int iCount = 0; iCount < gNice.Length; iCount++) {
                        gNice[iCount] = 0;
                    }
                    for (int iCount = 0; iCount < giId; iCount++) {
                        for (int jCount = 0; jCount < sNames.Length; jCount++) {
                            if (rbStation[iCount].Text == sNames[jCount]) {
                                gNice[iCount] = 1;
                            }
                        }
                    }
                }
                Mark();
            }
        }
    }
}
