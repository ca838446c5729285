// The app started on the stand-in phone in-process, used through the text screen as a user would.
using System.Security.Cryptography;
using EvsaTo;
using FlickerFusionApp.Database.Models;
using SQLite;
using StandInPhone;
using SupportServer;
using Xunit;

namespace FlickerFusionApp.Tests.Phone;

/// <summary>Shares MAUI's static state with the LorsaLio tests, so it runs in their collection.</summary>
[Collection("LorsaLio")]
public class PhoneTests
{
    /// <summary>
    /// Other tests register their own services, database and device hub; the phone starts the app
    /// as a new process would, with none of them.
    /// </summary>
    private static void ForgetOtherTestsServices()
    {
        // The Android helper's connection is closed and the shared helper's connection field
        // cleared, so the app opens its own database under the phone's storage.
        new LorsaLio.Droid.Data.SQLiteAndroid().ClearConnection();
        var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
        typeof(LorsaLio.Data.DataHelpers).GetField("connection", flags).SetValue(null, null);
        ((System.Collections.IDictionary)typeof(DependencyService).GetField("DependencyImplementations", flags).GetValue(null)).Clear();
        // Clearing the singleton field leaves no device manager from earlier tests for the app to
        // find.
        typeof(FlickerFusionApp.Devices.DeviceManager).GetField("instance", flags).SetValue(null, null);
        // Cleared so the app looks up the phone's notification service instead of keeping the one
        // earlier tests registered.
        typeof(LorsaLio.ApplicationHelpers).GetField("notificationService", flags).SetValue(null, null);
    }

    /// <summary>Starts the app on a phone with new storage, after the given files are put in it.</summary>
    private static PhoneScreen StartApp(TextWriter output, Action<string> prepareStorage = null)
    {
        // A new folder per start gives each test empty storage; StoredSubjects reads the database
        // under it.
        PhoneState.StorageRoot = Path.Combine(Path.GetTempPath(), "phone-test-" + Guid.NewGuid().ToString("N"));
        // Files are written before the services are reset and the app starts, so the app finds
        // them on its first read.
        prepareStorage?.Invoke(PhoneState.StorageRoot);
        ForgetOtherTestsServices();
        var screen = new PhoneScreen(output);
        PhoneLauncher.Start(typeof(FlickerFusionApp.Android.MainApplication).Assembly);
        return screen;
    }

    [Fact]
    public void SubjectAddedOnTheScreenIsListedAndStoredThenDeletedAfterConfirming()
    {
        var screen = StartApp(TextWriter.Null);
        Assert.Contains("MANAGE SUBJECTS", screen.Render());

        // Each command is a line for the text screen: tap a control, fill a field by its label,
        // then save.
        foreach (string command in new[] { "tap add", "enter First Name = Ada", "enter Last Name = Lovelace", "enter ID = 7", "tap save" })
        {
            screen.Execute(command);
        }

        Assert.Contains("- Lovelace, Ada [7]", screen.Render());
        // The row is read straight from the database file, showing the save reached storage.
        Assert.Equal(new[] { "Ada Lovelace 7" }, StoredSubjects());

        foreach (string command in new[] { "select Lovelace, Ada [7]", "tap edit", "tap delete" })
        {
            screen.Execute(command);
        }

        // Deleting asks first: the row stays until the question is answered Yes.
        Assert.Contains("? Confirm Delete", screen.Render());
        Assert.Single(StoredSubjects());
        screen.Execute("answer Yes");
        Assert.DoesNotContain("Lovelace", screen.Render());
        Assert.Empty(StoredSubjects());
    }

    [Fact]
    public void FatalErrorReportIsSentThenTheAppCloses()
    {
        using var server = new LocalSupportServer(Path.Combine(Path.GetTempPath(), "ffa-support-" + Guid.NewGuid().ToString("N")));
        // Port 0 lets the server take a free port; its Url is given to the app's report sender.
        server.Start(0);
        SubmissionObject.SupportServerAddress = server.Url;
        var screen = StartApp(TextWriter.Null, root =>
        {
            Directory.CreateDirectory(Path.Combine(root, "data"));
            // 4096 random bytes in place of the database file make the app fail at start and show
            // its error report page.
            File.WriteAllBytes(Path.Combine(root, "data", "FlickerFusionAppDatabase.db3"), RandomNumberGenerator.GetBytes(4096));
        });
        Assert.Contains("An error has occurred", screen.Render());

        foreach (string command in new[] { "enter Your name = Ada Lovelace", "enter Your e-mail address = ada@example.org", "enter Comments = broken database", "tap Submit" })
        {
            screen.Execute(command);
        }

        // Sending runs off the screen's thread, so the test waits up to ten seconds for the app to
        // close.
        Assert.True(SpinWait.SpinUntil(() => PhoneLauncher.Closed, 10000));
        Assert.Contains("! toast: Thank you. Your report has been sent to support.", screen.Render());
        // The server stores each submission as submission.xml somewhere under its data folder;
        // exactly one must exist and name the fatal error type.
        string report = File.ReadAllText(Assert.Single(Directory.GetFiles(server.DataFolder, "submission.xml", SearchOption.AllDirectories)));
        Assert.Contains("RptFatalError", report);
    }

    [Fact]
    public void DisabledStopImageOnTheRunPageTakesNoTap()
    {
        var output = new StringWriter();
        var screen = StartApp(output);
        // Adds a subject, chooses Self Control in the settings, selects the subject and starts the
        // run.
        foreach (string command in new[] { "tap add", "enter First Name = Ada", "tap save", "tap gear", "tap Self Control", "tap save", "select Ada", "tap starteye" })
        {
            screen.Execute(command);
        }

        Assert.Contains("(stopeye.png)", screen.Render());
        // The output is cleared so only the response to the next tap is compared.
        output.GetStringBuilder().Clear();
        screen.Execute("tap stopeye");

        // The screen answers a tap on a disabled image with this line, and the run page stays
        // shown.
        Assert.Equal("(stopeye is disabled)", output.ToString().Trim());
        Assert.StartsWith("== RunTaskPage ==", screen.Render());
    }

    private static string[] StoredSubjects()
    {
        // Opens the app's database file directly, apart from the app's own connection.
        using var connection = new SQLiteConnection(Path.Combine(PhoneState.StorageRoot, "data", "FlickerFusionAppDatabase.db3"));
        return connection.Table<Subject>().ToList().Select(s => $"{s.FirstName} {s.LastName} {s.Identifier}").ToArray();
    }
}
