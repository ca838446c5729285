/*
 * Code-behind for a page whose constructor only loads its XAML-defined layout.
 */
namespace FlickerFusionApp.Pages.RunTaskPage
{
   public partial class RunTaskPage : NoNavigationContentPageHandleBackPress
   {
      public RunTaskPage()
      {
         InitializeComponent();
      }
   }
}
