namespace LorsaLio.Controls
{
    /// <summary>
    /// Marks the Image that the platform renderers style.
    /// </summary>
    public class CustomImage : Image
    {
    }
}
