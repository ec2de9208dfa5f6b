/*
 * Plays embedded sounds and vibration patterns for success, error and scan feedback through one
 * shared, lazily created instance. Sounds are read from resources in the assembly that holds
 * FSMobileApp.App, and each play loads a fresh stream into one of two players. The success beep
 * and the scanner beep share one player, so starting either replaces what that player had loaded.
 */
using System;
using System.IO;
using System.Reflection;
using Plugin.SimpleAudioPlayer;
using Plugin.Vibrate;
using Xamarin.Forms;

namespace talrerio.im.Helpers
{
    public class AudioManager
    {
        private static AudioManager _instance;

        private static readonly object padlock = new object();

        private ISimpleAudioPlayer SuccessPlayer = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();

        private ISimpleAudioPlayer ErrorPlayer = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();

        public static AudioManager Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from building two
                // instances.
                if (_instance == null)
                {
                    lock (padlock)
                    {
                        if (_instance == null)
                        {
                            _instance = new AudioManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private Stream GetStreamFromFile(string filename)
        {
            var assembly = typeof(FSMobileApp.App).GetTypeInfo().Assembly;

            // For example, "Audio.error.mp3" becomes "FSMobileApp.Audio.error.mp3"; a name with no
            // matching resource yields a null stream.
            return assembly.GetManifestResourceStream("FSMobileApp." + filename);
        }

        private void PlaySuccess()
        {
            var fileName = "Audio.beep.mp3";
            var fileStream = GetStreamFromFile(fileName);

            SuccessPlayer.Load(fileStream);
            SuccessPlayer.Play();
        }

        private void Vibrate(long ms)
        {
            CrossVibrate.Current.Vibration(TimeSpan.FromMilliseconds(ms));
        }

        public void PlayError()
        {
            var fileName = "Audio.error.mp3";
            var fileStream = GetStreamFromFile(fileName);

            ErrorPlayer.Load(fileStream);
            ErrorPlayer.Play();
            Vibrate(500);
        }

        public async void Notify()
        {
            PlaySuccess();
            Vibrate(30);
            // Callers get control back at this await, so the second 30 ms pulse comes about 180 ms
            // later without the caller waiting for it.
            await System.Threading.Tasks.Task.Delay(180);
            Vibrate(30);
        }

        public void NotifyWhenScan()
        {
            PlaySuccessWhenScan();
        }
        private void PlaySuccessWhenScan()
        {
            var fileName = "Audio.scannerbeep.mp3";
            var fileStream = GetStreamFromFile(fileName);

            SuccessPlayer.Load(fileStream);
            SuccessPlayer.Play();
        }
    }
}
