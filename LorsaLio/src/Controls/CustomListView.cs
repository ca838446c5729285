namespace LorsaLio.Controls
{
    /// <summary>
    /// Marks the ListView that the platform renderers style.
    /// </summary>
    public class CustomListView : ListView
    {
    }
}
