/*
 * Speaks text with a rate, pitch and voice, and lists available voices.
 */
namespace LorsaLio.SoundPlayer
{
    public interface ITextToSpeech
    {
        void Speak(string text, float speechRate, float pitchValue, string selectedVoice);

        List<string> GatherVoices();
    }
}
