namespace LorsaLio.ContactSupport
{
    /// <summary>
    /// Base of the app's contact-support page, whose XAML binds a ContactSupportViewModelBase.
    /// </summary>
    public class ContactSupportPageBase : ContentPage
    {
    }
}
