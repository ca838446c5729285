/*
 * Drives contact-support submissions end to end through the app's view models. Each test builds a
 * view model, shows its page, fills the submission and executes its submit command. It then reads
 * what the user was told from the platform's notification list and what the local support server
 * wrote to disk. The constructor starts a fresh server in its own temporary folder, points
 * SubmissionObject at its URL, registers the support pages and clears old notifications; Dispose
 * stops the server.
 */
using System.Xml.Linq;
using EvsaTo;
using FlickerFusionApp.Pages;
using FlickerFusionApp.Tests.LorsaLioTests;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.ContactSupport;
using LorsaLio.Controls;
using LorsaLio.Droid.Controls;
using LorsaLio.Droid.ContactSupport;
using StandInPhone;
using SupportServer;
using Xunit;

namespace FlickerFusionApp.Tests.Support;

/// <summary>Contact support through the app's view models, against the local support server.</summary>
[Collection("LorsaLio")]
public sealed class SupportTests : IDisposable
{
    /// <summary>
    /// A new GUID per test instance gives each test its own data folder, so Received only sees
    /// submissions made by that test.
    /// </summary>
    private readonly LocalSupportServer server = new(Path.Combine(Path.GetTempPath(), "ffa-support-" + Guid.NewGuid().ToString("N")));

    public SupportTests()
    {
        TestPlatform.Init();
        DependencyService.RegisterSingleton<IScreenSize>(new ScreenSizeAndroid());
        // The server is started before its Url is read, and that Url is assigned to a static
        // address that every submission in this test uses.
        server.Start(0);
        SubmissionObject.SupportServerAddress = server.Url;
        // Both view model types map to the same page type, so ViewFactory.CreatePage can build a
        // ContactSupportPage for either of them.
        ViewFactory.RegisterPage<ContactSupportPage, ContactSupportViewModelException>();
        ViewFactory.RegisterPage<ContactSupportPage, ContactSupportViewModelUserRequest>();
        // The list is cleared under the same lock that Submit uses while polling it, so a test
        // never sees a message left by an earlier test.
        lock (TestPlatform.Notifications)
        {
            TestPlatform.Notifications.Clear();
        }
    }

    public void Dispose() => server.Stop();

    /// <summary>The page's fields as the support server kept them, one dictionary per accepted submission.</summary>
    private List<Dictionary<string, string>> Received() =>
        Directory.GetFiles(server.DataFolder, "submission.xml", SearchOption.AllDirectories)
            .Select(f => XElement.Load(f).Elements("Field").ToDictionary(e => (string)e.Attribute("Name"), e => e.Value)).ToList();

    /// <summary>Shows a navigation page in an application holding the app's resources.</summary>
    private static NavigationPage Show(NavigationPage root)
    {
        // A new App instance supplies the app's resource dictionary, which is merged into
        // Application.Current once the root is shown, so pages pushed later can use resources the
        // app defines.
        var app = new FlickerFusionApp.App();
        TestPlatform.Show(root);
        Application.Current.Resources.MergedDictionaries.Add(app.Resources);
        return root;
    }

    /// <summary>Fills the form as the user would, taps Submit and returns what the user is told.</summary>
    private static string Submit(ContactSupportViewModelBase viewModel, string name)
    {
        viewModel.MySubmissionObject.CustomerName = name;
        viewModel.MySubmissionObject.CustomerEmail = "ann@example.org";
        viewModel.MySubmissionObject.CustomerMessage = "The device does not flash.";
        viewModel.SubmitCommand.Execute(null);
        // Blocks until at least one notification exists; because the constructor emptied the list,
        // the first entry is the message about this submission.
        TestPlatform.WaitUntil(() => { lock (TestPlatform.Notifications) return TestPlatform.Notifications.Count > 0; });
        lock (TestPlatform.Notifications)
        {
            return TestPlatform.Notifications.FirstOrDefault();
        }
    }

    /// <summary>
    /// The user-request flow first pushes the support page over an empty root, so the page is on
    /// screen before the form is filled.
    /// </summary>
    private static string Submit(ContactSupportViewModelUserRequest viewModel, string name)
    {
        Show(new NavigationPage(new ContentPage())).PushAsync(ViewFactory.CreatePage(viewModel)).Wait();
        // The cast selects the base overload; without it the call would bind to this overload
        // again and recurse.
        return Submit((ContactSupportViewModelBase)viewModel, name);
    }

    [Fact]
    public void UserRequestReachesTheServerWithTheAppsNameAndVersion()
    {
        string told = Submit(new ContactSupportViewModelUserRequest("Device Serial: 12022ABC"), "Ann");

        Assert.Equal("Thank you. Your report has been sent to support.", told);
        var fields = Assert.Single(Received());
        Assert.Equal("FlickerFusionApp", fields["ApplicationName"]);
        Assert.Equal("1.0", fields["ApplicationVersion"]);
        // The view model puts a "User request" line before the message passed to its constructor.
        Assert.Equal("User request" + Environment.NewLine + "Device Serial: 12022ABC", fields["ApplicationMessage"]);
        Assert.StartsWith("RptQuestion|", fields["ReportTags"]);
        Assert.Equal("Ann", fields["CustomerName"]);
    }

    [Fact]
    public void WithoutANameNothingIsSentAndTheMissingValueIsTold()
    {
        // A name of a single space must be treated as empty, so validation rejects it before
        // anything is sent.
        string told = Submit(new ContactSupportViewModelUserRequest(""), " ");

        Assert.Equal("One or more required values were not set." + Environment.NewLine + "CustomerName cannot be empty.", told);
        Assert.Empty(Received());
    }

    [Fact]
    public void OfflinePhoneTellsThereIsNoConnectionAndSendsNothing()
    {
        // The current connectivity checker is saved so the finally block can restore it for later
        // tests in the collection.
        var internet = DependencyService.Get<IVerifyInternetConnection>();
        // The Android checker is swapped in together with PhoneState.Online set to false, so the
        // submission sees no connection.
        DependencyService.RegisterSingleton<IVerifyInternetConnection>(new VerifyInternetConnectionAndroid());
        PhoneState.Online = false;
        try
        {
            string told = Submit(new ContactSupportViewModelUserRequest(""), "Ann");

            Assert.Equal("No internet connection. Connect to the internet and try again.", told);
            Assert.Empty(Received());
        }
        finally
        {
            PhoneState.Online = true;
            DependencyService.RegisterSingleton(internet);
        }
    }

    [Fact]
    public void HandledExceptionOpensThePageAndItsReportArrivesAsAnError()
    {
        // The navigation page comes from NavigationPageHelper, and HandleException pushes the
        // support page onto that same page.
        var navigationPage = Show(NavigationPageHelper.Instance.GetNavigationPage(new ContentPage()));

        Assert.True(ApplicationHelpers.HandleException(new InvalidOperationException("flash failed"), false, "Device Serial: 12022ABC"));

        var page = Assert.IsType<ContactSupportPage>(navigationPage.CurrentPage);
        var viewModel = Assert.IsType<ContactSupportViewModelException>(page.BindingContext);
        // The report message starts with the exception text and ends with the extra information on
        // its own line.
        Assert.StartsWith("System.InvalidOperationException: flash failed", viewModel.MySubmissionObject.ApplicationMessage);
        Assert.EndsWith(Environment.NewLine + "Device Serial: 12022ABC", viewModel.MySubmissionObject.ApplicationMessage);

        Assert.Equal("Thank you. Your report has been sent to support.", Submit(viewModel, "Ann"));
        Assert.StartsWith("RptError|", Assert.Single(Received())["ReportTags"]);
        // The page is left once the user has been told.
        TestPlatform.WaitUntil(() => navigationPage.CurrentPage == navigationPage.RootPage);
        Assert.Same(navigationPage.RootPage, navigationPage.CurrentPage);
    }
}
