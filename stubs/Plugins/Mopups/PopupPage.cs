// Stand-in for the Mopups package (not served here): only Mopups.Pages.PopupPage, which
// LorsaLio's ViewFactory names as the type of the popup pages it creates. It is a plain page.
namespace Mopups.Pages
{
    public class PopupPage : ContentPage
    {
    }
}
