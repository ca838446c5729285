/*
 * MAUI page code-behind whose constructor only loads its XAML layout.
 */
using Microsoft.Maui.Controls;

namespace FlickerFusionApp.Pages.ManualControlPage
{
    public partial class ManualControlPage : NoNavigationContentPageHandleBackPress
    {
        public ManualControlPage()
        {
            // Named XAML elements stay unset until this runs.
            InitializeComponent();

        }
    }
}
