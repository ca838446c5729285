/*
 * Names seven kinds of sound, from beeps and thresholds to initialization.
 */
namespace LorsaLio.SoundPlayer;

public enum SoundType
{
    StartBeep,
    EndBeep,
    ShortBeep,
    EnterThreshold,
    ExitThreshold,
    InputClick,
    Initialize
}
