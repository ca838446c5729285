namespace LorsaLio.Controls
{
    /// <summary>
    /// An entry whose platform renderer opens the signed decimal number keyboard.
    /// </summary>
    public class ValidatedNumericCustomEntry : CustomEntry
    {
    }
}
