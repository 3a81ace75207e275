// Stand-in for Plugin.SimpleAudioPlayer: no speaker here; Load reads the sound, Play counts what would be heard.
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool Load(Stream audioStream);
        void Play();
    }

    public static class CrossSimpleAudioPlayer
    {
        public static int Tocadas { get; internal set; }

        public static ISimpleAudioPlayer CreateSimpleAudioPlayer() => new SimpleAudioPlayerImplementation();
    }

    public class SimpleAudioPlayerImplementation : ISimpleAudioPlayer
    {
        private byte[] _som;

        public bool Load(Stream audioStream)
        {
            if (audioStream == null)
            {
                return false;
            }
            using (var memoria = new MemoryStream())
            {
                audioStream.CopyTo(memoria);
                _som = memoria.ToArray();
            }
            return true;
        }

        /// <summary>
        /// Plays nothing, unlike the plugin; it only counts the call, even with no sound loaded.
        /// </summary>
        public void Play()
        {
            CrossSimpleAudioPlayer.Tocadas++;
        }
    }
}
