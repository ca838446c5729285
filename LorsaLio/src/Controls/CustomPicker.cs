namespace LorsaLio.Controls
{
    /// <summary>
    /// Marks the Picker that the platform renderers style.
    /// </summary>
    public class CustomPicker : Picker
    {
    }
}
