using EvsaTo;

namespace LorsaLio.ContactSupport
{
    /// <summary>
    /// The report of a handled exception: an error report, or a fatal one that ends the app once it
    /// is sent.
    /// </summary>
    public class ContactSupportViewModelException : ContactSupportViewModelBase
    {
        public ContactSupportViewModelException(string exceptionText, bool shouldCrashApp, string applicationMessage)
            : base(shouldCrashApp ? SubmissionObject.GenerateFatalError() : SubmissionObject.GenerateErrorReport(),
                "An error has occurred. Please tell us what you were doing and submit this report.",
                exceptionText, applicationMessage, shouldCrashApp)
        {
        }
    }
}
