namespace LorsaLio.Controls
{
    /// <summary>
    /// Marks the CollectionView that the platform renderers style.
    /// </summary>
    public class CustomCollectionView : CollectionView
    {
    }
}
