/*
 * Code-behind for the automatic test's settings view, which only loads its XAML-defined layout.
 */
using Microsoft.Maui.Controls;

namespace FlickerFusionApp.Tasks.AutomaticTask
{
    public partial class AutomaticTaskSettingsContentView : ContentView
    {
        public AutomaticTaskSettingsContentView()
        {
            this.InitializeComponent();
        }
    }
}
