// Stand-in for the Windows Media Player ActiveX control, a host program that can't run here.
// It plays nothing: it keeps the URL and a play state, raises PlayStateChange on each change,
// and shows the state and URL as its text. Only the members that SimulPad uses are here.
using System.ComponentModel;
using System.Windows.Forms;

namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsStopped = 1,
        wmppsPlaying = 3
    }
}

namespace AxWMPLib
{
    public class _WMPOCXEvents_PlayStateChangeEvent
    {
    }

    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(object sender, _WMPOCXEvents_PlayStateChangeEvent e);

    public class Settings
    {
        public int volume = 50;
    }

    public class Controls
    {
        private AxWindowsMediaPlayer player;

        public Controls(AxWindowsMediaPlayer player) {
            this.player = player;
        }

        public void play() {
            player.SetState(WMPLib.WMPPlayState.wmppsPlaying);
        }

        public void stop() {
            player.SetState(WMPLib.WMPPlayState.wmppsStopped);
        }
    }

    public class AxWindowsMediaPlayer : Label, ISupportInitialize
    {
        private string sUrl = "";

        public Settings settings = new Settings();
        public Controls Ctlcontrols;
        public string uiMode = "full";
        public WMPLib.WMPPlayState playState;
        public AxHost.State OcxState;

        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;

        public AxWindowsMediaPlayer() {
            Ctlcontrols = new Controls(this);
        }

        /// <summary>Setting the URL starts playing it, as the real control does.</summary>
        public string URL {
            get { return sUrl; }
            set {
                sUrl = value;
                SetState(WMPLib.WMPPlayState.wmppsPlaying);
            }
        }

        internal void SetState(WMPLib.WMPPlayState state) {
            playState = state;
            Text = state + " " + sUrl;
            if (PlayStateChange != null) {
                PlayStateChange(this, new _WMPOCXEvents_PlayStateChangeEvent());
            }
        }

        public void BeginInit() {
        }

        public void EndInit() {
        }
    }
}
