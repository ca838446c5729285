// Stands in for the support server that EvsaTo's SubmissionObject.Submit talks to. It serves the
// two paths of SubmissionObject's URLs on a local address:
//   GET  /ContactSupport/Submit/Challenge     -> a new ChallengeToken as XML (as ChallengeToken.FromXmlString reads it)
//   POST /ContactSupport/Submit/SubmitReport  -> a multipart form; accepted only when SubmissionIdentifier names a
//        token issued here and SubmissionAnswer is that token's answer; then kept in DataFolder/<Identifier>/
//        (submission.xml with every field and file part, files/ with the attached files) and answered with
//        {"identifier":"..."}. A form that is not multipart gives 400, an unknown identifier or wrong answer 403.
// Each issued token answers one submission.
using System.Collections.Concurrent;
using System.Xml.Linq;
using EvsaTo;

namespace SupportServer
{
    public sealed class LocalSupportServer : IDisposable
    {
        private const string PathChallenge = "/ContactSupport/Submit/Challenge";
        private const string PathSubmit    = "/ContactSupport/Submit/SubmitReport";

        private readonly ConcurrentDictionary<string, ChallengeToken> myIssuedTokens = new ConcurrentDictionary<string, ChallengeToken>();
        private WebApplication myApp;

        public LocalSupportServer(string dataFolder, TextWriter log = null)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Log        = log;
        }

        /// <summary>Folder under which each accepted submission gets a folder named after its identifier.</summary>
        public string DataFolder { get; }

        /// <summary>The address the server listens on once started (with the real port when started on port 0).</summary>
        public string Url { get; private set; }

        private TextWriter Log { get; }

        /// <summary>Starts on http://127.0.0.1:port; port 0 takes a free port (see <see cref="Url"/>).</summary>
        public void Start(int port)
        {
            Start($"http://127.0.0.1:{port}");
        }

        public void Start(string url)
        {
            Directory.CreateDirectory(DataFolder);

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);

            myApp = builder.Build();
            myApp.MapGet(PathChallenge, IssueChallenge);
            myApp.MapPost(PathSubmit, AcceptSubmission);
            myApp.StartAsync().GetAwaiter().GetResult();

            Url = myApp.Urls.First();
            Write($"Support server stand-in listening on {Url}, submissions in {DataFolder}");
        }

        /// <summary>Blocks until the process is asked to stop (Ctrl+C, SIGTERM).</summary>
        public void WaitForShutdown()
        {
            myApp.WaitForShutdown();
        }

        public void Stop()
        {
            if (myApp == null)
            {
                return;
            }

            myApp.StopAsync().GetAwaiter().GetResult();
            ((IDisposable) myApp).Dispose();
            myApp = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private IResult IssueChallenge()
        {
            var token = new ChallengeToken();
            myIssuedTokens[token.Identifier] = token;
            Write($"challenge {token.Identifier}");

            return Results.Text(token.ToXmlString(), "application/xml");
        }

        private async Task<IResult> AcceptSubmission(HttpRequest request)
        {
            if (!request.HasFormContentType)
            {
                Write("refused: not a form");
                return Results.BadRequest("Expected a multipart form.");
            }

            var form       = await request.ReadFormAsync();
            var identifier = form["SubmissionIdentifier"].ToString();
            var answer     = form["SubmissionAnswer"].ToString();

            if (!myIssuedTokens.TryRemove(identifier, out var token) || answer != token.Answer)
            {
                Write($"refused: {(token == null ? "unknown identifier" : "wrong answer")} '{identifier}'");
                return Results.StatusCode(StatusCodes.Status403Forbidden);
            }

            var folder      = Path.Combine(DataFolder, token.Identifier);
            var filesFolder = Path.Combine(folder, "files");
            Directory.CreateDirectory(filesFolder);

            var record = new XElement("Submission",
                new XAttribute("Identifier", token.Identifier),
                new XAttribute("Received", DateTime.UtcNow.ToString("o")));

            foreach (var field in form)
            {
                record.Add(new XElement("Field", new XAttribute("Name", field.Key), field.Value.ToString()));
            }

            foreach (var file in form.Files)
            {
                var name = Path.GetFileName(file.FileName);
                var path = Path.Combine(filesFolder, name);
                if (File.Exists(path))
                {
                    name = file.Name + "-" + name;
                    path = Path.Combine(filesFolder, name);
                }

                using (var stream = File.Create(path))
                {
                    await file.CopyToAsync(stream);
                }

                record.Add(new XElement("File",
                    new XAttribute("Part", file.Name),
                    new XAttribute("Name", name),
                    new XAttribute("Length", file.Length)));
            }

            record.Save(Path.Combine(folder, "submission.xml"));
            Write($"accepted {token.Identifier}: {form.Count} fields, {form.Files.Count} files -> {folder}");

            return Results.Json(new { Identifier = token.Identifier });
        }

        private void Write(string line)
        {
            Log?.WriteLine(line);
        }
    }
}
