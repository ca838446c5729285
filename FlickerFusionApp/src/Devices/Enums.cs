namespace FlickerFusionApp.Devices
{
/// <summary>
/// PLEASE LEAVE THIS LIST ALPHA-SORTED - ANSWER ON STACK OVERFLOW
/// http://stackoverflow.com/a/13572261/823039
/// </summary>

public enum ButtonPressEnum
{
    /// <summary>
    /// The export and task helpers switch on these names; renaming a member breaks those matches.
    /// </summary>
    Unknown,
    FusionOrIncrease,
    FlickerOrDecrease
}

/// <summary>
/// Message ids of the flicker fusion device (one byte at frame index 4). The device firmware
/// uses the same values.
/// </summary>
public enum DevComPassMessages
{
    ResetDevice = 0x01,
    StartFlash = 0x02,
    ChangeFrequency = 0x03,
    StopFlash = 0x04,
    StartFlickerTask = 0x05,
    StartFusionTask = 0x06,
    TargetUpdate = 0x10,
    ButtonPress = 0x11,
    TimeOut = 0x12
}

public enum DeviceTypes
{
    FlickerFusion,
    Unknown
}

public enum StimulusEnum
{
    Left,
    Right,
    Coincident,
    Alternate,
    NotSelected
}

public enum SweepRateEnum
{
    Half,
    One,
    Two,
    Four,
    NotSelected
}

/// <summary>
/// Stored as strings in the database and converted through TaskTypesEnumHelper, so renames must
/// stay in step with those strings.
/// </summary>
public enum TaskTypes
{
    SimpleFlicker,
    SimpleFusion,
    Automatic,
    Adaptive,
    SelfControl,
    NotSelected
}
}
