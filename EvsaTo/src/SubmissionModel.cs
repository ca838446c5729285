/*
 * Plain mutable data holder implementing ISubmissionData, adding answer and identifier strings and
 * a property-name constant. It has no logic, so nothing here checks or fills any value.
 */
using System;

namespace EvsaTo
{
    public class SubmissionModel : ISubmissionData
    {
        public const String PropertyNameSubmitFile = "SubmitFile";

        public string ApplicationMessage { get; set; }

        public string ApplicationName { get; set; }

        public string ApplicationVersion { get; set; }

        public string CustomerEmail { get; set; }

        public string CustomerMessage { get; set; }

        public string CustomerName { get; set; }

        public string CustomerPhone { get; set; }

        public string ReportTags { get; set; }

        public string SubmissionAnswer { get; set; }

        public string SubmissionIdentifier { get; set; }

    }
}
