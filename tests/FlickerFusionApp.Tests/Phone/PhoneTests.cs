// The app started on the stand-in phone in-process, used through the text screen as a user would.
using FlickerFusionApp.Database.Models;
using SQLite;
using StandInPhone;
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
        new LorsaLio.Droid.Data.SQLiteAndroid().ClearConnection();
        var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
        typeof(LorsaLio.Data.DataHelpers).GetField("connection", flags).SetValue(null, null);
        ((System.Collections.IDictionary)typeof(DependencyService).GetField("DependencyImplementations", flags).GetValue(null)).Clear();
        typeof(FlickerFusionApp.Devices.DeviceManager).GetField("instance", flags).SetValue(null, null);
    }

    [Fact]
    public void SubjectAddedOnTheScreenIsListedAndStoredThenDeletedAfterConfirming()
    {
        PhoneState.StorageRoot = Path.Combine(Path.GetTempPath(), "phone-test-" + Guid.NewGuid().ToString("N"));
        ForgetOtherTestsServices();
        var screen = new PhoneScreen(TextWriter.Null);
        PhoneLauncher.Start(typeof(FlickerFusionApp.Android.MainApplication).Assembly);
        Assert.Contains("MANAGE SUBJECTS", screen.Render());

        foreach (string command in new[] { "tap add", "enter First Name = Ada", "enter Last Name = Lovelace", "enter ID = 7", "tap save" })
        {
            screen.Execute(command);
        }

        Assert.Contains("- Lovelace, Ada [7]", screen.Render());
        Assert.Equal(new[] { "Ada Lovelace 7" }, StoredSubjects());

        foreach (string command in new[] { "select Lovelace, Ada [7]", "tap edit", "tap delete" })
        {
            screen.Execute(command);
        }

        Assert.Contains("? Confirm Delete", screen.Render());
        Assert.Single(StoredSubjects());
        screen.Execute("answer Yes");
        Assert.DoesNotContain("Lovelace", screen.Render());
        Assert.Empty(StoredSubjects());
    }

    private static string[] StoredSubjects()
    {
        using var connection = new SQLiteConnection(Path.Combine(PhoneState.StorageRoot, "data", "FlickerFusionAppDatabase.db3"));
        return connection.Table<Subject>().ToList().Select(s => $"{s.FirstName} {s.LastName} {s.Identifier}").ToArray();
    }
}
