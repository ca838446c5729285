/*
 * Runs Export Data, Show Manual and database copy and restore on the phone's storage, through the
 * Android file and SQLite implementations. The constructor registers those services, captures mail
 * through TestEmail and reported phone actions through Record, and empties the external folder.
 * Each test then builds its own database with EmptyDatabase and checks the files left behind. The
 * static constructor grants storage permission once for the whole run.
 */
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using FlickerFusionApp.Database;
using FlickerFusionApp.Database.Export;
using FlickerFusionApp.Database.Models;
using FlickerFusionApp.Database.Repositories;
using FlickerFusionApp.Tests.LorsaLioTests;
using HarmonyLib;
using LorsaLio.Data;
using LorsaLio.Droid;
using LorsaLio.Droid.Data;
using LorsaLio.Droid.FileOperations;
using LorsaLio.FileOperations;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using StandInPhone;
using Xunit;

namespace FlickerFusionApp.Tests.Export;

/// <summary>Export Data, Show Manual and the database copies, on the stand-in phone's storage.</summary>
[Collection("LorsaLio")]
public sealed class ExportTests : IDisposable
{
    private const string Manual = "FlickerFusionManual_Android_v11.13.19.pdf";
    private static readonly TestEmail Mail = new();
    private readonly List<string> reported = new();
    /// <summary>
    /// Saved so Dispose can restore the culture the constructor replaces.
    /// </summary>
    private readonly CultureInfo culture = CultureInfo.CurrentCulture;

    /// <summary>Test-only: storage permission granted, as Android 14 does for the app's own external folder.</summary>
    static ExportTests()
    {
        var check = typeof(Permissions).GetNestedType("BasePlatformPermission").GetMethod(nameof(Permissions.BasePermission.CheckStatusAsync));
        new Harmony("tests.export.permissions").Patch(check, prefix: new HarmonyMethod(typeof(ExportTests).GetMethod(nameof(Granted), BindingFlags.Static | BindingFlags.NonPublic)));
    }

    /// <summary>
    /// Harmony prefix: returning false skips the real check, and __result becomes Granted.
    /// </summary>
    private static bool Granted(ref Task<PermissionStatus> __result)
    {
        __result = Task.FromResult(PermissionStatus.Granted);
        return false;
    }

    public ExportTests()
    {
        TestPlatform.Init();
        // Email's default implementation becomes TestEmail, so composing a mail only records it.
        typeof(Email).GetMethod("SetDefault", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { Mail });
        DependencyService.RegisterSingleton<ISQLite>(new SQLiteAndroid());
        DependencyService.RegisterSingleton<IFileOperations>(new FileOperationsAndroid());
        ApplicationSpecific.DatabaseNameBase = "FlickerFusionAppDatabase";
        ApplicationSpecific.DatabaseNameExtension = ".db3";
        // The invariant culture fixes the date and decimal formats the export writes.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        PhoneState.Reported += Record;
        // Emptied so the single-file checks see only what this test writes.
        foreach (var file in Directory.GetFiles(External))
        {
            File.Delete(file);
        }
    }

    public void Dispose()
    {
        PhoneState.Reported -= Record;
        CultureInfo.CurrentCulture = culture;
    }

    private static string External => new FileOperationsAndroid().GetDirectoryPath(StorageLocation.External);

    private void Record(string kind, string text)
    {
        lock (reported)
        {
            reported.Add(kind + ": " + text);
        }
    }

    /// <summary>A fresh database with the app's tables.</summary>
    private static async Task<SQLite.SQLiteConnection> EmptyDatabase()
    {
        // The cached connection is dropped before the file is deleted, so the next connection
        // opens the new empty database rather than the old one.
        DataHelpers.ClearConnection();
        File.Delete(DependencyService.Get<ISQLite>().DatabaseFullPath);
        await AppDatabaseHelper.CreateDatabaseIfNeeded();
        return await DataHelpers.ConnectionAsync();
    }

    private static int AddResult(SQLite.SQLiteConnection db, int subjectId, string type, double? frequency, string stimulus)
    {
        var result = new TaskResult { SubjectId = subjectId, TaskType = type, CompletionTime = 1772619630, ResultFrequency = frequency };
        // Insert fills in result.Id, which the detail row references; the returned detail id links
        // the type-specific row.
        db.Insert(result);
        var detail = new BaseTaskDetail { TaskResultId = result.Id, Stimulus = stimulus, Luminance = 100 };
        db.Insert(detail);
        return detail.Id;
    }

    [Fact]
    public async Task ExportWritesEverySubjectAndResultAndMailsTheFile()
    {
        var db = await EmptyDatabase();
        var jane = new Subject { FirstName = "Jane", LastName = "Doe", Identifier = "7" };
        var roe = new Subject { LastName = "Roe" };
        db.InsertAll(new[] { jane, roe, new Subject { FirstName = "Poe" } });
        db.Insert(new AutomaticTaskDetail { BaseTaskDetailId = AddResult(db, jane.Id, "Automatic", 31.6, "Coincident"), SweepRate = 1, StartingFlickerRate = 20, FlickerResult = 33.2, StartingFusionRate = 40, DelaySeconds = 1 });
        db.Insert(new SimpleTaskDetail { BaseTaskDetailId = AddResult(db, roe.Id, "SimpleFusion", null, "Left"), SweepRate = 0.5, StartingFrequency = 30 });
        // Subject 999 does not exist, so this result appears under no subject in the export.
        AddResult(db, 999, "Adaptive", 20, "Right");

        // The export mails its file when done, so the test waits for a composed message.
        ExportHelper.EmailXml();
        TestPlatform.WaitUntil(() => Mail.Sent != null);

        string file = Assert.Single(Directory.GetFiles(External, "ExportXml_*.xml"));
        // The name carries an eight-digit and a six-digit stamp; the mail's only attachment is
        // this same file.
        Assert.Matches(@"ExportXml_\d{8}_\d{6}\.xml$", file);
        Assert.Equal(file, Assert.Single(Mail.Sent.Attachments).FullPath);
        Assert.Equal("Flicker Fusion Export", Mail.Sent.Subject);
        var subjects = XElement.Load(file).Elements("Subject").ToList();
        Assert.Equal(
            "<Subject><FirstName>Jane</FirstName><LastName>Doe</LastName><Identifier>7</Identifier><TaskResults><TaskResult>" +
            "<TaskType>Automatic</TaskType><CompletionTime>03/04/2026 10:20:30</CompletionTime><ResultFrequency>31.6 Hz</ResultFrequency>" +
            "<BaseTaskDetail><Stimulus>Coincident</Stimulus><Luminance>100</Luminance></BaseTaskDetail><AutomaticTaskDetail><SweepRate>1</SweepRate>" +
            "<StartingFlickerRate>20</StartingFlickerRate><FlickerResult>33.2</FlickerResult><StartingFusionRate>40</StartingFusionRate>" +
            "<FusionResult /><DelaySeconds>1</DelaySeconds></AutomaticTaskDetail></TaskResult></TaskResults></Subject>",
            subjects[0].ToString(SaveOptions.DisableFormatting));
        // A null frequency is written as NA and SimpleFusion as Simple Fusion; an unset first name
        // or identifier becomes an empty element.
        Assert.Equal(
            "<Subject><FirstName /><LastName>Roe</LastName><Identifier /><TaskResults><TaskResult><TaskType>Simple Fusion</TaskType>" +
            "<CompletionTime>03/04/2026 10:20:30</CompletionTime><ResultFrequency>NA</ResultFrequency><BaseTaskDetail><Stimulus>Left</Stimulus>" +
            "<Luminance>100</Luminance></BaseTaskDetail><SimpleTaskDetail><SweepRate>0.5</SweepRate><StartingFrequency>30</StartingFrequency>" +
            "</SimpleTaskDetail></TaskResult></TaskResults></Subject>",
            subjects[1].ToString(SaveOptions.DisableFormatting));
        // A subject with no results still appears with an empty TaskResults, and subjects keep
        // insertion order.
        Assert.Equal("<Subject><FirstName>Poe</FirstName><LastName /><Identifier /><TaskResults /></Subject>", subjects[2].ToString(SaveOptions.DisableFormatting));
        Assert.Equal(3, subjects.Count);
    }

    [Fact]
    public void ShowManualLeavesTheManualInExternalStorageAndOpensIt()
    {
        // The manual is placed where the app reads its assets, under the phone's storage root.
        Directory.CreateDirectory(Path.Combine(PhoneState.StorageRoot, "assets"));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Assets", Manual), Path.Combine(PhoneState.StorageRoot, "assets", Manual), true);
        ApplicationSpecific.CurrentManualName = Manual;
        ApplicationSpecific.FileProviderSuffix = "fileprovider";
        ApplicationSpecific.MainActivity = new global::Android.App.Activity();

        // ShowManual copies the manual to external storage and opens it with a VIEW intent on a
        // content URI.
        new ShowManualAndroid().ShowManual();
        TestPlatform.WaitUntil(() => { lock (reported) return reported.Count > 0; });

        Assert.Equal(File.ReadAllBytes(Path.Combine(PhoneState.StorageRoot, "assets", Manual)), File.ReadAllBytes(Path.Combine(External, Manual)));
        Assert.Contains("intent: VIEW application/pdf content://", Assert.Single(reported));
        Assert.EndsWith("/" + Manual, reported[0]);
        // Deleting external files removes just the copied manual.
        Assert.Equal(1, new FileOperationsAndroid().DeleteExternalFiles());
        Assert.False(File.Exists(Path.Combine(External, Manual)));
    }

    [Fact]
    public async Task DatabaseCopiedForMailingAndRestoredGivesBackItsRows()
    {
        var db = await EmptyDatabase();
        db.Insert(new Subject { LastName = "Kept" });
        var sqlite = DependencyService.Get<ISQLite>();
        // The suffix goes between the database name base and the extension; the last path returned
        // is that copy.
        var copies = await sqlite.CopyForEmailing("_phone_20260304");
        Assert.Equal(Path.Combine(External, "FlickerFusionAppDatabase_phone_20260304.db3"), copies.Last());

        // Saved after the copy, so the restore must drop this row.
        SubjectRepository.Instance.Save(new Subject { LastName = "Later" });
        await sqlite.RestoreBackupDatabase(copies);
        // Reconnects so the repository reads the restored file.
        await DataHelpers.ConnectionAsync();

        Assert.Equal(new[] { "Kept" }, SubjectRepository.Instance.GetAll().Select(s => s.LastName));
        // One copy was made, so one is deleted, leaving no .db3 files in the external folder.
        Assert.Equal(1, sqlite.DeleteExternalDatabaseCopies());
        Assert.Empty(Directory.GetFiles(External, "*.db3"));
    }

    /// <summary>
    /// Keeps only the last composed message; nothing is sent.
    /// </summary>
    private sealed class TestEmail : IEmail
    {
        public EmailMessage Sent { get; private set; }

        public bool IsComposeSupported => true;

        public Task ComposeAsync(EmailMessage message)
        {
            Sent = message;
            return Task.CompletedTask;
        }
    }
}
