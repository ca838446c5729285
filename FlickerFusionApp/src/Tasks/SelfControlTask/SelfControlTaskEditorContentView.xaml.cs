/*
 * Code-behind for the self-control task editor view; it only loads its compiled XAML layout.
 */
namespace FlickerFusionApp.Tasks.SelfControlTask
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelfControlTaskEditorContentView : ContentView
    {
        public SelfControlTaskEditorContentView()
        {
            InitializeComponent();
        }
    }
}
