/*
 * Ties a page's lifetime to its back-press view model. Each appearance sets the model's BoundPage
 * and resubscribes its hardware back-button handler, the first appearance also clears the
 * unsaved-changes flag, and disappearing unsubscribes the handler.
 */
using Microsoft.Maui.Controls;

namespace LorsaLio.AppStructure
{
    public class VerifyBackPressContentPage : ContentPage
    {
        /// <summary>
        /// Cleared after the first appearance, so coming back from a pushed page keeps earlier
        /// edits counted as unsaved.
        /// </summary>
        private bool initialAppearance = true;

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                var model = (VerifyBackPressBaseViewModel)BindingContext;
                if (model != null)
                {
                    model.BoundPage = this;
                    model.SubscribeToEvents();
                    if (initialAppearance)
                    {
                        model.ResetUnsavedChanges();
                    }
                }

                initialAppearance = false;
            }
            catch (Exception exception)
            {
                if (!ApplicationHelpers.HandleException(exception))
                {
                    throw;
                }
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                // Unsubscribing while hidden keeps a covered page from reacting to back presses
                // meant for the page on top.
                base.OnDisappearing();
                
                ((VerifyBackPressBaseViewModel)BindingContext)?.ClearEventSubscriptions();
            }
            catch (Exception exception)
            {
                if (!ApplicationHelpers.HandleException(exception))
                {
                    throw;
                }
            }
        }
    }
}
