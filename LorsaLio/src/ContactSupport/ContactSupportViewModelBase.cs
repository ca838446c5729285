using System.Windows.Input;
using EvsaTo;
using LorsaLio.AppStructure;

namespace LorsaLio.ContactSupport
{
    /// <summary>
    /// What the contact-support page binds: a heading, the report the user fills in, and Submit,
    /// which sends the report and tells the user the result.
    /// </summary>
    public abstract class ContactSupportViewModelBase : BaseViewModel
    {
        private const string NoInternetMessage = "No internet connection. Connect to the internet and try again.";
        private const string SubmittedMessage = "Thank you. Your report has been sent to support.";

        private readonly bool shouldCrashApp;

        /// <param name="reportText">what the report says about its cause, before the app's own message</param>
        protected ContactSupportViewModelBase(SubmissionObject submissionObject, string mainText, string reportText, string applicationMessage, bool shouldCrashApp)
        {
            MySubmissionObject = submissionObject;
            MainText = mainText;
            // The report is refused without an application message, so the report text always
            // comes first and the app's message (e.g. the device serial) is added to it.
            MySubmissionObject.ApplicationMessage = string.IsNullOrWhiteSpace(applicationMessage) ? reportText : reportText + Environment.NewLine + applicationMessage;
            this.shouldCrashApp = shouldCrashApp;
            SubmitCommand = new Command(Submit);
        }

        public string MainText { get; }

        public SubmissionObject MySubmissionObject { get; }

        public ICommand SubmitCommand { get; }

        private async void Submit()
        {
            try
            {
                var applicationInformation = DependencyService.Get<IApplicationInformation>();
                MySubmissionObject.ApplicationName = applicationInformation.ProductName;
                MySubmissionObject.ApplicationVersion = applicationInformation.ProductVersion;
                MySubmissionObject.AddTags(applicationInformation.PlatformTag);

                if (!DependencyService.Get<IVerifyInternetConnection>().IsInternetConnected)
                {
                    ApplicationHelpers.NotifyUser(NoInternetMessage, true);
                    return;
                }

                var result = await MySubmissionObject.Submit();
                if (result.Result != ValidationResult.ValidationResults.Success)
                {
                    // The validation message does not name the missing values; the report's own
                    // errors do.
                    var message = MySubmissionObject.IsValid ? result.Message : result.Message + Environment.NewLine + MySubmissionObject.Error;
                    ApplicationHelpers.NotifyUser(message, true);
                    return;
                }

                ApplicationHelpers.NotifyUser(SubmittedMessage, true);
                await Navigation.Pop();

                if (shouldCrashApp)
                {
                    Application.Current?.Quit();
                }
            }
            catch (Exception exception)
            {
                // Reporting a failure of the report itself would open another report page.
                ApplicationHelpers.NotifyUser(exception.Message, true);
            }
        }
    }
}
