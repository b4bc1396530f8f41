// Stand-in for the Windows Media Player interop (WMPLib, AxWMPLib; not their code): the player control hosted in the
// tutorial window and the settings and controls it calls. Playing is not simulated: the player only keeps its state.
namespace WMPLib
{
    public interface IWMPSettings
    {
        void setMode(string bstrMode, bool varfMode);
    }

    public interface IWMPControls
    {
        void play();

        void pause();

        void stop();
    }

    public enum WMPPlayState
    {
        wmppsUndefined = 0,
        wmppsStopped = 1,
        wmppsPaused = 2,
        wmppsPlaying = 3,
    }
}

namespace AxWMPLib
{
    using System.Collections.Generic;
    using WMPLib;

    public class AxWindowsMediaPlayer : System.Windows.Forms.Control, IWMPSettings, IWMPControls
    {
        private readonly Dictionary<string, bool> modes = new Dictionary<string, bool>();

        public string URL { get; set; }

        public bool stretchToFit { get; set; }

        public bool enableContextMenu { get; set; }

        public WMPPlayState playState { get; private set; }

        public IWMPSettings settings
        {
            get { return this; }
        }

        public IWMPControls Ctlcontrols
        {
            get { return this; }
        }

        void IWMPSettings.setMode(string bstrMode, bool varfMode)
        {
            modes[bstrMode] = varfMode;
        }

        void IWMPControls.play()
        {
            playState = WMPPlayState.wmppsPlaying;
        }

        void IWMPControls.pause()
        {
            playState = WMPPlayState.wmppsPaused;
        }

        void IWMPControls.stop()
        {
            playState = WMPPlayState.wmppsStopped;
        }
    }
}
