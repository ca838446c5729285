/*
 * Plays a named sound at a volume and duration, or an input click.
 */
namespace LorsaLio.SoundPlayer;

public interface IPlaySounds
{
    void PlaySound(string soundFileName, int volume, int duration, bool androidOnMainThread = true);
    
    void PlayInputClick();
}
