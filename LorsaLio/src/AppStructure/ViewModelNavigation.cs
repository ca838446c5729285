namespace LorsaLio.AppStructure
{
    /// <summary>
    /// The navigation a view model uses, tied to the page it is bound to. Every page of the app
    /// sits in the one NavigationPage, so Pop removes the top page of that stack whichever page
    /// this was made for.
    /// </summary>
    public class ViewModelNavigation
    {
        private readonly Page page;

        public ViewModelNavigation(Page page)
        {
            this.page = page;
        }

        public Task Push(Page page)
        {
            return this.page.Navigation.PushAsync(page);
        }

        public Task Pop(bool animated = true)
        {
            return page.Navigation.PopAsync(animated);
        }
    }
}
