namespace LorsaLio.Controls
{
    /// <summary>
    /// Base of the items shown in pickers. The picker shows ToString(); a placeholder item stands
    /// for "nothing chosen yet".
    /// </summary>
    public abstract class PickerItemBase
    {
        protected PickerItemBase(bool isListPlaceholder)
        {
            IsListPlaceholder = isListPlaceholder;
        }

        public bool IsListPlaceholder { get; }
    }
}
