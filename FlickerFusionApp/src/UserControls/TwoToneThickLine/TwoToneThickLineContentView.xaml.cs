/*
 * Code-behind for a content view that only loads its compiled XAML markup and adds no logic.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace FlickerFusionApp.UserControls.TwoToneThickLine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TwoToneThickLineContentView : ContentView
    {
        public TwoToneThickLineContentView()
        {
            InitializeComponent();
        }
    }
}
