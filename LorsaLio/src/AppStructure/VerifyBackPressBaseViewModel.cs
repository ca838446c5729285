using System.Runtime.CompilerServices;
using Microsoft.Maui.Graphics;

namespace LorsaLio.AppStructure
{
    /// <summary>
    /// Base view model for pages that need to base the back button's behavior on whether or not there are lingering
    /// unsaved changes should subclass this.
    ///     
    /// Any property set that should indicate there are unsaved changes needs to use the below SetProperty instead of the BaseViewModel's SetProperty
    /// </summary>
    public abstract class VerifyBackPressBaseViewModel : BaseViewModel
    {
        private readonly bool shouldVerifyBackButtonPress;

        /// <param name="shouldVerifyBackButtonPress">indicates whether or not to ask the user for verification when the back button is pressed</param>
        protected VerifyBackPressBaseViewModel(bool shouldVerifyBackButtonPress, Color entryBackgroundColor, Color invalidEntryBackgroundColor)
        {
            this.shouldVerifyBackButtonPress = shouldVerifyBackButtonPress;

            EntryBackgroundColor = entryBackgroundColor;
            InvalidEntryBackgroundColor = invalidEntryBackgroundColor;
        }

        public VerifyBackPressContentPage BoundPage { get; set; }

        protected bool AreUnsavedChanges { get; set; }

        protected Color EntryBackgroundColor { get; }

        protected Color InvalidEntryBackgroundColor { get; }

        /// <summary>
        /// Empty by default. Pages that verify back presses should override this to supply the
        /// alert text.
        /// </summary>
        protected virtual string BackButtonWarningMessage => string.Empty;
        
        public void SubscribeToEvents()
        {
            try
            {
                // Removing first keeps repeated calls, one per OnAppearing, from attaching the
                // handler twice and running the back-press logic twice per press.
                ClearEventSubscriptions();
                NavigationPageHelper.Instance.HardwareBackButtonPressed += BackButtonPressed;
            }
            catch (Exception exception)
            {
                // The exception is swallowed only when HandleException reports it handled;
                // otherwise it is rethrown with its original stack.
                if (!ApplicationHelpers.HandleException(exception))
                {
                    throw;
                }
            }
        }

        public void ClearEventSubscriptions()
        {
            try
            {
                NavigationPageHelper.Instance.HardwareBackButtonPressed -= BackButtonPressed;
            }
            catch (Exception exception)
            {
                if (!ApplicationHelpers.HandleException(exception))
                {
                    throw;
                }
            }
        }

        public void ResetUnsavedChanges()
        {
            try
            {
                AreUnsavedChanges = false;
            }
            catch (Exception exception)
            {
                if (!ApplicationHelpers.HandleException(exception))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Marks the page dirty before the base call, whatever that call returns, so every property
        /// routed through this setter counts as an unsaved change.
        /// </summary>
        protected new bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            AreUnsavedChanges = true;
            return base.SetProperty(ref storage, value, propertyName);
        }

        /// <summary>
        /// Use this setter for display-only state so that setting it never triggers the back-button
        /// warning.
        /// </summary>
        protected new bool SetPropertyDoNotImpactUnsavedChanges<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            return base.SetProperty(ref storage, value, propertyName);
        }

        protected virtual async void BackButtonPressed(object sender, EventArgs e)
        {
            try
            {
                // Without a bound page there is nothing to show the alert on, so the press is
                // ignored.
                if (BoundPage != null)
                {
                    var shouldNavigateBack = true;

                    if (shouldVerifyBackButtonPress)
                    {
                        if (AreUnsavedChanges || ArePageSpecificUnsavedChanges())
                        {
                            // DisplayAlert returns true for the accept button, so only "Yes"
                            // continues with navigating back.
                            shouldNavigateBack = await BoundPage.DisplayAlert("Warning", BackButtonWarningMessage, "Yes", "No");
                        }
                    }

                    if (shouldNavigateBack)
                    {
                        // Cleanup and unsubscription run before the pop, so this handler is
                        // detached before the page leaves the stack.
                        PageSpecificCleanup();
                        ClearEventSubscriptions();
                        await Navigation.Pop(true);
                    }
                }
            }
            catch (Exception exception)
            {
                if (!ApplicationHelpers.HandleException(exception))
                {
                    throw;
                }
            }
        }

        /// <returns>true if there are page-sepecific unsaved changes, false otherwise. unsaved or unverified changes exist on the page. default</returns>
        protected virtual bool ArePageSpecificUnsavedChanges()
        {
            // By default only the shared AreUnsavedChanges flag decides whether to warn.
            return false;
        }

        protected virtual void PageSpecificCleanup() { }
    }
}
