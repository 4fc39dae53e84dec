/*
 * Plays one of three embedded wave sounds unless Mute is set; Mute is checked on every call. Each
 * method opens the manifest resource named "Silhouette.Scanner.Sounds." plus the file name from
 * the executing assembly, so the embedded resource's namespace and file name must match that
 * string exactly.
 */
using System.IO;
using System.Media;
using System.Reflection;

namespace Galtetec.Scanner
{
    public class SoundManager : ISoundManager
    {
        public bool Mute { get; set; }

        public void PlayButtonPressedSound()
        {
            if (Mute)
            {
                return;
            }

            // A new player is created and disposed on each call, and nothing is cached between
            // sounds.
            using (var player = new SoundPlayer(GetSoundStream("ImageCaptureStart.wav")))
            {
                player.Play();
            }
        }

        public void PlayErrorSound()
        {
            if (Mute)
            {
                return;
            }

            using (var player = new SoundPlayer(GetSoundStream("ImageCaptureError.wav")))
            {
                player.Play();
            }
        }

        public void PlayShutterSound()
        {
            if (Mute)
            {
                return;
            }

            using (var player = new SoundPlayer(GetSoundStream("ShutterSound.wav")))
            {
                player.Play();
            }
        }

        private Stream GetSoundStream(string soundName)
        {
            var resourcePath = $"Silhouette.Scanner.Sounds.{soundName}";
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath);
        }
    }
}
