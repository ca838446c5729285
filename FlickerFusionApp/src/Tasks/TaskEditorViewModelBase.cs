using FlickerFusionApp.Devices;
using FlickerFusionApp.UserControls.BasicSettingsSelector;
using LorsaLio.AppStructure;
using LorsaLio.Controls;

namespace FlickerFusionApp.Tasks;

/// <summary>
/// Base class for all view models used to set the task settings for the various tasks.
/// </summary>
public abstract class TaskEditorViewModelBase : BaseViewModel
{
    private BasicSettingsSelectorViewModel basicSettings;

    /// <summary>
    /// Tries to fetch the settings which are task specific to associate them with a specific
    /// task type. Cna be overridden to enable granularity of task type specific settigns. If the
    /// user has not made a choice in any of the versions of the type specific settings, the
    /// implementation of this method must return null.
    /// </summary>
    /// <returns>Settings, which are task specific and set. Might be null.</returns>
    protected abstract TaskSettingsBase TryGetTaskSpecificSettings();

    protected TaskEditorViewModelBase(
        StimulusEnum stimulus, int luminance, SweepRateEnum sweepRate)
    {
        // The three-argument overload includes a sweep rate; the two-argument one below is for
        // tasks without one.
        BasicSettings = new BasicSettingsSelectorViewModel(
            stimulus, luminance, sweepRate);
    }

    protected TaskEditorViewModelBase(
        StimulusEnum stimulus, int luminance)
    {
        BasicSettings = new BasicSettingsSelectorViewModel(stimulus, luminance);
    }
    
    /// <summary>
    /// View model for the basic setting selector containing the stimulus, luminance and sweep-rate selection.
    /// </summary>
    public BasicSettingsSelectorViewModel BasicSettings
    {
        get => basicSettings;
        set => SetProperty(ref basicSettings, value);
    }

    /// <summary>
    /// Tries to fetch the selected settings for a specific combination of task type, stimulus, luminance and
    /// sweep-rate. Returns null if one of above criteria has not been validly selected by the user.
    /// </summary>
    /// <returns>The validly selected settings or null if not all required values have been selected.</returns>
    public TaskSettingsBase TryGetSettings()
    {
        // Basic values are checked first so task-specific settings are not fetched when the base
        // selection is incomplete.
        if (!BasicSettings.AreBaseRequiredValuesSelected())
        {
            return null;
        }

        var settings = TryGetTaskSpecificSettings();
        if (settings == null)
        {
            return null;
        }
        // Stimulus, luminance and the like are copied onto the task-specific object, which is then
        // returned; nothing is built when either part is missing.
        BasicSettings.AddBasicSettings(settings);
        return settings;
    }
}
