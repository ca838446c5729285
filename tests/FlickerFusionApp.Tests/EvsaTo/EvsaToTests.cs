/*
 * Checks the support submission's field validation and the challenge token's XML round trip and
 * answer. Filled sets every application and customer field except phone, so each test clears
 * fields to see which ones its report type requires. IsValid, the per-field indexer and Error all
 * reflect the same rules, and Submit returns the validation failure as its result.
 */
using EvsaTo;
using Xunit;

namespace FlickerFusionApp.Tests.EvsaTo
{
    public class SubmissionObjectValidationTests
    {
        static SubmissionObject Filled(SubmissionObject submission)
        {
            submission.ApplicationName = "Flicker Fusion";
            submission.ApplicationVersion = "1.0";
            submission.ApplicationMessage = "message";
            submission.CustomerName = "Ann";
            submission.CustomerEmail = "ann@example.org";
            submission.CustomerMessage = "help";
            return submission;
        }

        [Fact]
        public void ContactInfoIsSatisfiedByPhoneOrEmail()
        {
            var question = Filled(SubmissionObject.GenerateQuestion());
            Assert.True(question.IsValid);

            // With email cleared and phone never set, both contact fields report empty, since
            // either one satisfies the contact requirement.
            question.CustomerEmail = "";
            Assert.False(question.IsValid);
            Assert.Equal("CustomerEmail cannot be empty.", question[nameof(SubmissionObject.CustomerEmail)]);
            Assert.Equal("CustomerPhone cannot be empty.", question[nameof(SubmissionObject.CustomerPhone)]);

            question.CustomerPhone = "555 0100";
            Assert.True(question.IsValid);
        }

        [Theory]
        [InlineData(nameof(SubmissionObject.CustomerName))]
        [InlineData(nameof(SubmissionObject.CustomerMessage))]
        [InlineData(nameof(SubmissionObject.ApplicationMessage))]
        public void WhitespaceCountsAsEmpty(string field)
        {
            var question = Filled(SubmissionObject.GenerateQuestion());
            // Set by reflection so one test covers each field; three spaces count as empty.
            typeof(SubmissionObject).GetProperty(field).SetValue(question, "   ");

            Assert.False(question.IsValid);
            // With one field missing, Error holds just that field's message.
            Assert.Equal(field + " cannot be empty.", question.Error);
        }

        [Fact]
        public void RequirementsFollowTheReportType()
        {
            // An error report needs contact info but no user message.
            var error = Filled(SubmissionObject.GenerateErrorReport());
            error.CustomerMessage = "";
            Assert.True(error.IsValid);

            // A hidden file submission needs neither contact info nor a user message.
            var hidden = Filled(SubmissionObject.GenerateHiddenFileSubmission());
            hidden.CustomerName = "";
            hidden.CustomerEmail = "";
            hidden.CustomerMessage = "";
            Assert.True(hidden.IsValid);

            // The application fields are needed by every type.
            hidden.ApplicationVersion = "";
            Assert.Equal("ApplicationVersion cannot be empty.", hidden.Error);

            var fatal = Filled(SubmissionObject.GenerateFatalError());
            fatal.CustomerMessage = "";
            fatal.CustomerName = "";
            // Fatal errors need both message and name; Error joins the messages with two spaces,
            // message first.
            Assert.Equal("CustomerMessage cannot be empty.  CustomerName cannot be empty.", fatal.Error);
        }

        [Fact]
        public async Task SubmitOfAnInvalidObjectReturnsTheValidationError()
        {
            var question = Filled(SubmissionObject.GenerateQuestion());
            question.CustomerName = "";

            // An invalid object comes back as an Error result with a fixed message and no
            // exception.
            var result = await question.Submit();

            Assert.Equal(ValidationResult.ValidationResults.Error, result.Result);
            Assert.Equal("One or more required values were not set.", result.Message);
            Assert.Null(result.Exception);
        }
    }

    public class ChallengeTokenTests
    {
        [Fact]
        public void XmlRoundTripKeepsIdentifierCodeAndAnswer()
        {
            var token = new ChallengeToken();

            // A new token's identifier and code survive ToXmlString and FromXmlString, and the
            // answer recomputes to the same value.
            var copy = ChallengeToken.FromXmlString(token.ToXmlString());

            Assert.Equal(token.Identifier, copy.Identifier);
            Assert.Equal(token.Code, copy.Code);
            Assert.Equal(token.Answer, copy.Answer);
            Assert.False(copy.IsEmpty);
        }

        [Theory]
        [InlineData("AQIDBAUGBwgJCgsM", "BAMCAQAHBg0MCwoJ")]
        public void AnswerMixesEachByteWithItsMirror(string code, string answer)
        {
            var token = new ChallengeToken { Code = code };

            // Answer is computed from Code once Code is set.
            Assert.Equal(answer, token.Answer);
        }

        [Theory]
        [InlineData("<ChallengeToken><Code>AQID</Code></ChallengeToken>")]
        [InlineData("<Other><Identifier>ABC</Identifier><Code>AQID</Code></Other>")]
        public void DocumentWithoutIdentifierOrCodeGivesNull(string xml)
        {
            // Both documents give null: one lacks Identifier, the other's root is not
            // ChallengeToken.
            Assert.Null(ChallengeToken.FromXmlString(xml));
        }
    }
}
