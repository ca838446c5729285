using EvsaTo;

namespace LorsaLio.ContactSupport
{
    /// <summary>
    /// A question or request the user sends from the menu.
    /// </summary>
    public class ContactSupportViewModelUserRequest : ContactSupportViewModelBase
    {
        public ContactSupportViewModelUserRequest(string applicationMessage)
            : base(SubmissionObject.GenerateQuestion(),
                "Contact Support: enter your contact information and your question, then submit.",
                "User request", applicationMessage, false)
        {
        }
    }
}
