namespace LorsaLio.Controls
{
    /// <summary>
    /// Marks the DatePicker that the platform renderers style.
    /// </summary>
    public class CustomDatePicker : DatePicker
    {
    }
}
