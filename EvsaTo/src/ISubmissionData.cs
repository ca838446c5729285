/*
 * Eight read-write string properties describing an application, its customer contact details and
 * report tags.
 */
namespace EvsaTo
{
    internal interface ISubmissionData
    {
        string ApplicationMessage { get; set; }

        string ApplicationName { get; set; }

        string ApplicationVersion { get; set; }

        string CustomerEmail { get; set; }

        string CustomerMessage { get; set; }

        string CustomerName { get; set; }

        string CustomerPhone { get; set; }

        string ReportTags { get; set; }
    }
}
