/*
 * Code-behind for the simple task settings view; it only loads its compiled XAML layout.
 */
namespace FlickerFusionApp.Tasks.SimpleTask
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimpleTaskSettingsContentView : ContentView
    {
        public SimpleTaskSettingsContentView()
        {
            InitializeComponent();
        }
    }
}
