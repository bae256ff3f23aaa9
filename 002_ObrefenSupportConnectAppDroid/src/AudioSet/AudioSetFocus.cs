using Android.Content;
using Android.Media;

namespace Obrefen.Support.ConnectApp.Droid.AudioSet
{
    /// <summary>
    /// Single shared holder of the device's audio focus for a call: while focused, other apps'
    /// sound is paused and the call plays on the speaker in communication mode; losing focus
    /// restores the mode and speaker setting found before.
    /// </summary>
    public class AudioSetFocus
    {
        private static AudioSetFocus instance;

        private readonly AudioManager audioManager;

        private Mode previousMode;

        private bool previousSpeakerphoneOn;

        private bool focused;

        /// <summary>
        /// The first call creates the instance from the context's audio service; later calls return
        /// it unchanged.
        /// </summary>
        public static AudioSetFocus GetOrCreate(Context context)
        {
            if (instance == null)
                instance = new AudioSetFocus(context);

            return instance;
        }

        private AudioSetFocus(Context context)
        {
            audioManager = (AudioManager)context.GetSystemService(Context.AudioService);
        }

        /// <summary>
        /// Asking for the state already held does nothing, so repeated requests while a call
        /// reconnects keep the settings found before the call.
        /// </summary>
        public void SetAudioFocus(bool focus)
        {
            if (focus == focused)
            {
                return;
            }
            focused = focus;

            if (focus)
            {
                previousMode = audioManager.Mode;
                previousSpeakerphoneOn = audioManager.SpeakerphoneOn;
                audioManager.RequestAudioFocus(null, Stream.VoiceCall, AudioFocus.GainTransient);
                audioManager.Mode = Mode.InCommunication;
                audioManager.SpeakerphoneOn = true;
            }
            else
            {
                audioManager.Mode = previousMode;
                audioManager.SpeakerphoneOn = previousSpeakerphoneOn;
                audioManager.AbandonAudioFocus(null);
            }
        }
    }
}
