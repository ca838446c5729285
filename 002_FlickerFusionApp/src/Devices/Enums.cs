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
