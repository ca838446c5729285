// Stands in for the support server that EvsaTo's SubmissionObject.Submit talks to: starts
// LocalSupportServer until Ctrl+C.
//   dotnet run --project stubs/SupportServer -- [--urls http://127.0.0.1:5080] [--data DIR]
// The data folder defaults to $SUPPORT_SERVER_DATA, else ./support-submissions.
namespace SupportServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var url  = "http://127.0.0.1:5080";
            var data = Environment.GetEnvironmentVariable("SUPPORT_SERVER_DATA") ?? "support-submissions";

            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--urls":
                        url = args[i + 1];
                        break;
                    case "--data":
                        data = args[i + 1];
                        break;
                    default:
                        Console.Error.WriteLine($"Unknown option {args[i]}; use --urls URL --data DIR");
                        Environment.Exit(2);
                        break;
                }
            }

            using (var server = new LocalSupportServer(data, Console.Out))
            {
                server.Start(url);
                server.WaitForShutdown();
            }
        }
    }
}
