namespace Galtetec.Scanner
{
    /// <summary>
    /// Plays the scanner's feedback sounds; Mute can be read and set.
    /// </summary>
    public interface ISoundManager
    {
        bool Mute { get; set; }

        void PlayButtonPressedSound();

        void PlayErrorSound();

        void PlayShutterSound();
    }
}
