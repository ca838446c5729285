using System.Collections.ObjectModel;
using LorsaLio.Controls;

namespace FlickerFusionApp.Tasks;

/// <summary>
/// Class storing all possible starting frequency which can be selected by the user in the
/// various tasks.
/// We allow the same starting frequency in the simple task for both flicker and fusion.
/// However, for the automatic experiment, we have a different set for flicker and fusion.
/// </summary>
public class StartingFrequencyItem : PickerItemBase
{
    /// <summary>
    /// Text shown by the picker through ToString; it is not derived from StartingFrequency.
    /// </summary>
    private readonly string stringRepresentation;
        
    /// <summary>
    /// Each get builds a new collection, so callers never share or mutate one list.
    /// </summary>
    public static ObservableCollection<StartingFrequencyItem> FlickerStartingFrequencyPickerItems
    {
        get
        {
            return new ObservableCollection<StartingFrequencyItem>
            {
                new StartingFrequencyItem(false, 1, "1 Hz"),
                new StartingFrequencyItem(false, 10, "10 Hz"),
                new StartingFrequencyItem(false, 20, "20 Hz")
            };
        }
    }
        
    public static ObservableCollection<StartingFrequencyItem> FusionStartingFrequencyPickerItems
    {
        get
        {
            return new ObservableCollection<StartingFrequencyItem>
            {
                new StartingFrequencyItem(false, 40, "40 Hz"),
                new StartingFrequencyItem(false, 50, "50 Hz"),
                new StartingFrequencyItem(false, 60, "60 Hz"),
                new StartingFrequencyItem(false, 70, "70 Hz"),
                new StartingFrequencyItem(false, 80, "80 Hz"),
                new StartingFrequencyItem(false, 90, "90 Hz"),
                new StartingFrequencyItem(false, 100, "100 Hz"),
            };
        }
    }
        
    public double? StartingFrequency { get; }

    public StartingFrequencyItem(bool isListPlaceholder, double? startingFrequency, string stringRepresentation) 
        : base(isListPlaceholder)
    {
        StartingFrequency = startingFrequency;
        this.stringRepresentation = stringRepresentation;
    }

    public override string ToString()
    {
        return stringRepresentation;
    }
        
    public override bool Equals(object obj)
    {
        if (obj is StartingFrequencyItem item)
        {
            // All placeholders are equal to each other regardless of their frequency.
            if (IsListPlaceholder)
            {
                return item.IsListPlaceholder;
            }
            // A null frequency on a non-placeholder never equals anything, not even itself.
            if (StartingFrequency != null && item.StartingFrequency != null)
            {
                // Tolerance of 0.001 Hz, e.g. 10.0004 equals 10.
                return Math.Abs(StartingFrequency.Value - item.StartingFrequency.Value) < 0.001;
            }
        }
        return false;
    }

    /// <summary>
    /// We simply multiply the starting frequency by 1000 and use that as hash-code.
    /// We are aware that this pattern is very much in contradiction to Microsoft's guidelines
    /// https://learn.microsoft.com/en-us/dotnet/api/system.object.gethashcode
    /// the reason is, that here, float-values aren't stored including their decimal places.
    /// Thus we need to somehow "round" to the next integer.
    /// </summary>
    public override int GetHashCode()
    {
        if (StartingFrequency != null)
        {
            // Example: 10 Hz gives 10000 and 12.5 Hz gives 12500; the multiplier of 1000 matches
            // the 0.001 tolerance in Equals, though values within tolerance can straddle an
            // integer and hash differently.
            return (int)(1000 * StartingFrequency.Value);
        }
        // Placeholders and null frequencies share this fixed hash, which keeps equal placeholders
        // hashing alike.
        return -99;
    }
}
