/*
 * Runs each task type through the real view models and navigation against a DeviceRig whose device
 * answers as a subject with a threshold of SimulatedThresholdHz. The tests check both what each
 * task computes and what the repositories store. OpenRunPage saves a subject, optionally connects
 * the device, pushes the subject's results page and opens the run page from it. RunAndSave then
 * runs a task, waits for the result page and for the device to stop flashing, taps Save and checks
 * the stored TaskResult and BaseTaskDetail rows. StaircaseTests drives ModifiedBinaryHelper on its
 * own, without the rig.
 */
using FlickerFusionApp.Database.Models;
using FlickerFusionApp.Database.Repositories;
using FlickerFusionApp.Devices;
using FlickerFusionApp.Pages.ManageSubjectsPage;
using FlickerFusionApp.Pages.RunTaskPage;
using FlickerFusionApp.Pages.SubjectPage;
using FlickerFusionApp.Pages.SubjectResultsPage;
using FlickerFusionApp.Pages.TaskResultPage;
using FlickerFusionApp.Pages.TaskSetupPage;
using FlickerFusionApp.Tasks;
using FlickerFusionApp.Tasks.AdaptiveTask;
using FlickerFusionApp.Tasks.AutomaticTask;
using FlickerFusionApp.Tasks.SelfControlTask;
using FlickerFusionApp.Tasks.SimpleTask;
using FlickerFusionApp.Tests.DeviceTests;
using FlickerFusionApp.Tests.LorsaLioTests;
using LorsaLio.AppStructure;
using Xunit;

namespace FlickerFusionApp.Tests.TaskTests;

/// <summary>Each test type run from a subject's results page against the device stand-in's simulated subject.</summary>
[Collection("LorsaLio")]
public sealed class TaskTests : IDisposable
{
    /// <summary>
    /// A fresh rig for each test instance, released in Dispose.
    /// </summary>
    private readonly DeviceRig rig = new();

    public void Dispose() => rig.Dispose();

    private Page Top => rig.Navigation.CurrentPage;

    // The device reports rates in counts of 0.0149 Hz, so a press at the threshold may read up to 0.0075 Hz beside it.

    /// <summary>A stored subject's results page with the run page pushed on it, the device connected.</summary>
    private (Subject Subject, RunTaskViewModel Run) OpenRunPage(double? thresholdHz, bool connect = true)
    {
        // A six-character random identifier keeps this subject apart from subjects saved by
        // earlier tests.
        var subject = new Subject { FirstName = "Ann", LastName = "Lee", Identifier = Guid.NewGuid().ToString("N")[..6] };
        SubjectRepository.Instance.Save(subject);
        if (connect)
        {
            // Connecting is optional, so a test can check what happens when Run is tapped with no
            // device.
            rig.SelectAndConnect();
        }
        // A null threshold is what later tests use to make the device give no response.
        rig.Device.SimulatedThresholdHz = thresholdHz;
        var results = new SubjectResultsViewModel(subject);
        rig.Navigation.PushAsync(ViewFactory.CreatePage(results)).Wait();
        // ShowTaskViewModel pushes the run page, so afterwards Top's binding context is the
        // RunTaskViewModel that is returned.
        results.ShowTaskViewModel().Wait();
        return (subject, (RunTaskViewModel)Top.BindingContext);
    }

    /// <summary>Runs the task; the result page replaces the run page; Save stores it and returns to the results page.</summary>
    private (TaskResult Result, BaseTaskDetail Base) RunAndSave(RunTaskViewModel run, Subject subject, TaskViewModelBase task, Action whileRunning = null)
    {
        // The task is assigned before Run is tapped, because the run page runs whichever task view
        // model it holds.
        run.TaskViewModel = task;
        DeviceRig.Tap(run.RunTaskCommand);
        whileRunning?.Invoke();
        Assert.True(DeviceRig.Until(() => Top.BindingContext is TaskResultViewModel, 15));
        var shown = (TaskResultViewModel)Top.BindingContext;
        // The result page shows the same task instance, so callers can read the results straight
        // from the task they passed in.
        Assert.Same(task, shown.TaskViewModel);
        Assert.True(shown.SaveButtonVisible);
        // Save is tapped only after the device has stopped flashing, so no sweep is still running
        // when the page is left.
        Assert.True(DeviceRig.Until(() => rig.Device.FlashingRateHz == null));
        DeviceRig.Tap(shown.SaveCommand);
        // If the wait fails, the name of the page type on top is reported as the assertion
        // message.
        Assert.True(DeviceRig.Until(() => Top.BindingContext is SubjectResultsViewModel), Top.GetType().Name);
        // The subject is new, so exactly one result row must exist for it after a single save.
        var result = Assert.Single(TaskResultRepository.Instance.GetAllForSubject(subject.Id));
        // The stored type string and frequency must match the task's own type and result.
        Assert.Equal((TaskTypesEnumHelper.GetDatabaseStringForTaskType(task.TaskSettings.TaskType), task.ResultFrequency), (result.TaskType, result.ResultFrequency));
        var baseDetail = BaseTaskDetailRepository.Instance.GetForTask(result.Id);
        Assert.Equal((StimulusEnumHelper.GetDatabaseStringForStimulus(task.TaskSettings.Stimulus), task.TaskSettings.Luminance), (baseDetail.Stimulus, baseDetail.Luminance));
        return (result, baseDetail);
    }

    /// <summary>
    /// Flicker starts above the threshold and fusion starts below it, so each range lies past the
    /// threshold in the sweep's direction, with 0.01 Hz of slack on the near side.
    /// </summary>
    [Theory]
    [InlineData(TaskTypes.SimpleFlicker, 38.4, 38, 37.5, 38.01)]
    [InlineData(TaskTypes.SimpleFusion, 21.6, 22, 21.99, 22.5)]
    public void SimpleTaskStoresTheRateAtThePress(TaskTypes type, double start, double threshold, double low, double high)
    {
        var (subject, run) = OpenRunPage(threshold);
        var task = new SimpleTaskViewModel(new SimpleTaskSettings(type, StimulusEnum.Left, 80, SweepRateEnum.Half, start));

        var (_, baseDetail) = RunAndSave(run, subject, task);

        Assert.InRange(task.ResultFrequency.Value, low, high);
        var detail = SimpleTaskDetailRepository.Instance.GetForBaseDetail(baseDetail.Id);
        // SweepRateEnum.Half is stored as 0.5 together with the starting frequency.
        Assert.Equal((0.5, start), (detail.SweepRate, detail.StartingFrequency));
    }

    [Fact]
    public void AutomaticTaskStoresBothThresholdsAndTheirMean()
    {
        var (subject, run) = OpenRunPage(30);
        // The flicker sweep starts at the fusion starting frequency and the other way round (crossed names, kept).
        var task = new AutomaticTaskViewModel(new AutomaticTaskSettings(StimulusEnum.Coincident, 100, SweepRateEnum.Half, 29.6, 30.4, 0));

        var (_, baseDetail) = RunAndSave(run, subject, task);

        // The two sweeps approach 30 Hz from opposite sides, so their ranges mirror each other
        // around it.
        Assert.InRange(task.FlickerTestResult.Value, 29.5, 30.01);
        Assert.InRange(task.FusionTestResult.Value, 29.99, 30.5);
        // The overall result must be the mean of the two thresholds, compared to nine decimal
        // places.
        Assert.Equal((task.FlickerTestResult.Value + task.FusionTestResult.Value) / 2, task.ResultFrequency.Value, 9);
        var detail = AutomaticTaskDetailRepository.Instance.GetForBaseDetail(baseDetail.Id);
        Assert.Equal((0.5, 29.6, task.FlickerTestResult, 30.4, task.FusionTestResult, 0d),
            (detail.SweepRate, detail.StartingFlickerRate, detail.FlickerResult, detail.StartingFusionRate, detail.FusionResult, detail.DelaySeconds));
    }

    [Fact]
    public void AdaptiveTaskStoresTheStaircaseEndValue()
    {
        var (subject, run) = OpenRunPage(23);
        var task = new AdaptiveTaskViewModel(new AdaptiveTaskSettings(StimulusEnum.Right, 50, 20));

        var (_, baseDetail) = RunAndSave(run, subject, task);

        // The adaptive result is deterministic for this threshold and start, so it is compared
        // exactly rather than within a range.
        Assert.Equal(23.15, task.ResultFrequency.Value, 9);
        Assert.Equal(20, AdaptiveTaskDetailRepository.Instance.GetForBaseDetail(baseDetail.Id).StartingFrequency);
    }

    [Fact]
    public void SelfControlStepsByTheStageRulesAndStoresTheRateAtAccept()
    {
        var (subject, run) = OpenRunPage(30);
        var rates = new List<string>();
        // Keeps only "flashing" log lines and drops their nine-character prefix and last three
        // characters; the list is locked here and in the wait, because the log handler and the
        // test both touch it.
        rig.Device.Log += line => { lock (rates) if (line.StartsWith("flashing ")) rates.Add(line[9..^3]); };
        var task = new SelfControlTaskViewModel(new SelfControlTaskSettings(StimulusEnum.Alternate, 60, 20));

        var (_, baseDetail) = RunAndSave(run, subject, task, () =>
        {
            // Accept is tapped only after thirteen rates have been logged, so the whole trace
            // asserted below has happened.
            Assert.True(DeviceRig.Until(() => { lock (rates) return rates.Count >= 13; }, 15));
            DeviceRig.Tap(run.AcceptTaskCommand);
        });

        // First press sets the direction; each reversal refines the step (10, 5, 2.5, 1, 0.5, 0.1),
        // a same-way press past the last reversal by the wiggle coarsens it.
        Assert.Equal(new[] { "20.0", "10.0", "15.0", "20.0", "25.0", "30.0", "27.5", "28.5", "29.5", "30.5", "30.0", "29.5", "29.6" }, rates.Take(13));
        // The accepted rate must lie within 0.5 Hz of the 30 Hz threshold.
        Assert.InRange(task.ResultFrequency.Value, 29.5, 30.5);
        Assert.Equal(20, SelfControlTaskDetailRepository.Instance.GetForBaseDetail(baseDetail.Id).StartingFrequency);
    }

    [Fact]
    public void DeviceTimeOutInTheFusionSweepEndsTheAutomaticTestUnsaved()
    {
        var (subject, run) = OpenRunPage(30);
        // The sweep rate and starting values are set so the run moves on to the fusion sweep after
        // the flicker result.
        run.TaskViewModel = new AutomaticTaskViewModel(new AutomaticTaskSettings(StimulusEnum.Coincident, 100, SweepRateEnum.Four, 99.5, 31, 0));
        DeviceRig.Tap(run.RunTaskCommand);
        // The threshold is removed only once the flicker result exists, so the device stops
        // answering during the fusion sweep.
        Assert.True(DeviceRig.Until(() => ((AutomaticTaskViewModel)run.TaskViewModel).FlickerTestResult.HasValue));
        rig.Device.SimulatedThresholdHz = null;

        // The run button being enabled again marks the end of the failed run.
        Assert.True(DeviceRig.Until(() => run.RunButtonEnabled));
        Assert.True(rig.WasTold("No response. Please try again."));
        // The pause gives any late navigation time to happen before the test checks that the run
        // page is still on top.
        Thread.Sleep(300);
        Assert.Same(run, Top.BindingContext);
        Assert.Null(rig.Device.FlashingRateHz);
        Assert.Empty(TaskResultRepository.Instance.GetAllForSubject(subject.Id));
    }

    [Fact]
    public void RunNeedsAConnectedDeviceAndCancelStopsTheDevice()
    {
        var (subject, run) = OpenRunPage(null, connect: false);
        DeviceRig.Tap(run.RunTaskCommand);
        // Without a connection, Run is refused with a message and the run button stays enabled.
        Assert.True(rig.WasTold("Connect device and try again"));
        Assert.True(run.RunButtonEnabled);

        rig.SelectAndConnect();
        run.TaskViewModel = new SimpleTaskViewModel(new SimpleTaskSettings(TaskTypes.SimpleFlicker, StimulusEnum.Left, 80, SweepRateEnum.Half, 90));
        DeviceRig.Tap(run.RunTaskCommand);
        // A rate below 90 shows the sweep has started downward from its 90 Hz start before Cancel
        // is tapped.
        Assert.True(DeviceRig.Until(() => rig.Device.FlashingRateHz is double rate && rate < 90));
        DeviceRig.Tap(run.CancelTaskCommand);

        Assert.True(DeviceRig.Until(() => rig.Device.FlashingRateHz == null));
        Assert.True(run.RunButtonEnabled);
        Assert.Empty(TaskResultRepository.Instance.GetAllForSubject(subject.Id));
    }

    [Fact]
    public void PreviewFromTaskSetupRunsWithoutASubjectAndSavesNothing()
    {
        rig.SelectAndConnect();
        rig.Device.SimulatedThresholdHz = 39.6;
        // The total before the preview is taken so the test can show afterwards that the preview
        // stored nothing.
        int stored = TaskResultRepository.Instance.GetAll().Count();
        // Stored settings that differ from the ones handed to the setup page let the test tell
        // which set is run.
        StoredTaskSettingRepository.Instance.UpdateStoredTaskSettings(new SimpleTaskSettings(TaskTypes.SimpleFlicker, StimulusEnum.Right, 20, SweepRateEnum.One, 60));
        var setup = new TaskSetupViewModel(new SimpleTaskSettings(TaskTypes.SimpleFlicker, StimulusEnum.Left, 80, SweepRateEnum.Half, 40));
        rig.Navigation.PushAsync(ViewFactory.CreatePage(setup)).Wait();
        DeviceRig.Tap(setup.PreviewTaskCommand);
        Assert.True(DeviceRig.Until(() => Top.BindingContext is RunTaskViewModel));
        var run = (RunTaskViewModel)Top.BindingContext;
        Assert.Equal("Simple Flicker Preview", run.TaskTypeStringWithPreview);
        // The settings handed to the setup page, not the stored ones, are run.
        var settings = (SimpleTaskSettings)run.TaskViewModel.TaskSettings;
        Assert.Equal((StimulusEnum.Left, 80, 40d), (settings.Stimulus, settings.Luminance, settings.StartingFrequency));

        DeviceRig.Tap(run.RunTaskCommand);

        Assert.True(DeviceRig.Until(() => Top.BindingContext is TaskResultViewModel));
        var shown = (TaskResultViewModel)Top.BindingContext;
        // A preview has no subject, so neither the Save button nor the subject is shown.
        Assert.False(shown.SaveButtonVisible || shown.SubjectIsVisible);
        // The result must land at or just below the 39.6 Hz threshold.
        Assert.InRange(shown.TaskViewModel.ResultFrequency.Value, 39, 39.61);
        Assert.Equal(stored, TaskResultRepository.Instance.GetAll().Count());
    }

    [Fact]
    public void NewSubjectsSaveAndRunOpensTheRunPageOverItsResults()
    {
        // The rig's root page is the manage-subjects page, which is where this flow starts.
        var main = (ManageSubjectsViewModel)Top.BindingContext;
        DeviceRig.Tap(main.AddSubjectCommand);
        Assert.True(DeviceRig.Until(() => Top.BindingContext is SubjectViewModel));
        var subject = (SubjectViewModel)Top.BindingContext;
        subject.FirstName = "Bo";

        DeviceRig.Tap(subject.SaveSubjectAndRunCommand);

        Assert.True(DeviceRig.Until(() => Top.BindingContext is RunTaskViewModel));
        // Save and Run must leave the manage-subjects page, then the new subject's results page,
        // then the run page on the stack, in that order.
        Assert.Equal(new[] { typeof(ManageSubjectsViewModel), typeof(SubjectResultsViewModel), typeof(RunTaskViewModel) },
            rig.Navigation.Navigation.NavigationStack.Select(page => page.BindingContext.GetType()));
        Assert.Equal(subject.SubjectId, ((RunTaskViewModel)Top.BindingContext).Subject.SubjectId);
    }

    [Fact]
    public void StoredResultShowsItsSettingsDeletesAfterConfirmingAndSubjectDeleteCascades()
    {
        var subject = new Subject { FirstName = "Cy", Identifier = "9" };
        SubjectRepository.Instance.Save(subject);
        // Results are set directly on the view models and stored without running the device.
        var simple = new SimpleTaskViewModel(new SimpleTaskSettings(TaskTypes.SimpleFusion, StimulusEnum.Right, 70, SweepRateEnum.Two, 10)) { ResultFrequency = 31.2 };
        var automatic = new AutomaticTaskViewModel(new AutomaticTaskSettings(StimulusEnum.Left, 90, SweepRateEnum.One, 20, 40, 2)) { FlickerTestResult = 33.2, FusionTestResult = 30.1, ResultFrequency = 31.65 };
        simple.StoreTaskResult(subject.Id);
        automatic.StoreTaskResult(subject.Id);
        var stored = TaskResultRepository.Instance.GetAllForSubject(subject.Id).ToList();
        var storedSimple = stored.Single(result => result.TaskType == "SimpleFusion");
        // The automatic mean of 31.65 is displayed with one decimal as "31.6 Hz".
        Assert.Equal("31.6 Hz", stored.Single(result => result.TaskType == "Automatic").ResultFrequencyDisplay);

        var shown = new TaskResultViewModel(new SubjectViewModel(subject), storedSimple);
        rig.Navigation.PushAsync(ViewFactory.CreatePage(shown)).Wait();
        var settings = (SimpleTaskSettings)shown.TaskViewModel.TaskSettings;
        Assert.Equal((TaskTypes.SimpleFusion, StimulusEnum.Right, 70, SweepRateEnum.Two, 10d, 31.2), (settings.TaskType, settings.Stimulus, settings.Luminance, settings.SweepRate, settings.StartingFrequency, shown.TaskViewModel.ResultFrequency));
        // The first confirmation is answered no, so both results must still exist after the first
        // Delete.
        TestPlatform.AlertAnswers.Enqueue(false);
        DeviceRig.Tap(shown.DeleteCommand);
        Assert.Equal(2, TaskResultRepository.Instance.GetAllForSubject(subject.Id).Count());
        // Answering yes deletes the simple result, removes its base detail and returns to the
        // manage-subjects page.
        TestPlatform.AlertAnswers.Enqueue(true);
        DeviceRig.Tap(shown.DeleteCommand);
        Assert.True(DeviceRig.Until(() => Top.BindingContext is ManageSubjectsViewModel));
        Assert.Single(TaskResultRepository.Instance.GetAllForSubject(subject.Id));
        Assert.Null(BaseTaskDetailRepository.Instance.GetForTask(storedSimple.Id));

        // A detail row that cannot be deleted rolls the whole cascade back.
        LorsaLio.Data.DataHelpers.Connection.Execute("CREATE TEMP TRIGGER KeepDetail BEFORE DELETE ON AutomaticTaskDetail BEGIN SELECT RAISE(ABORT, 'kept'); END");
        // With the trigger in place, deleting the automatic detail aborts and the subject and its
        // remaining result must survive.
        SubjectRepository.Instance.RemoveById(subject.Id);
        // The trigger is dropped at once, so the later delete and other tests are not blocked by
        // it.
        LorsaLio.Data.DataHelpers.Connection.Execute("DROP TRIGGER KeepDetail");
        Assert.Contains(SubjectRepository.Instance.GetAll(), row => row.Id == subject.Id);
        Assert.Single(TaskResultRepository.Instance.GetAllForSubject(subject.Id));
        // The failed cascade brings up the contact support page, which is popped before the test
        // goes on.
        Assert.True(DeviceRig.Until(() => Top is Pages.ContactSupportPage));
        rig.Navigation.PopAsync().Wait();

        // Base detail ids are collected before the subject is deleted, because they can no longer
        // be looked up afterwards; the null-conditional covers the simple result, whose base
        // detail is already gone.
        var baseIds = stored.Select(result => BaseTaskDetailRepository.Instance.GetForTask(result.Id)?.Id).ToList();
        SubjectRepository.Instance.RemoveById(subject.Id);
        Assert.DoesNotContain(SubjectRepository.Instance.GetAll(), row => row.Id == subject.Id);
        Assert.Empty(TaskResultRepository.Instance.GetAllForSubject(subject.Id));
        Assert.All(stored, result => Assert.Null(BaseTaskDetailRepository.Instance.GetForTask(result.Id)));
        // OfType<int> skips the null id, so only base details that still existed are checked for
        // orphaned automatic details.
        Assert.All(baseIds.OfType<int>(), id => Assert.Null(AutomaticTaskDetailRepository.Instance.GetForBaseDetail(id)));
    }
}

/// <summary>
/// Exercises ModifiedBinaryHelper directly, with no device or pages involved.
/// </summary>
public class StaircaseTests
{
    /// <summary>The notes' traces: a subject pressing flicker below the threshold and fusion at or above it.</summary>
    [Theory]
    [InlineData(50, 38, 38.15, 8)]
    [InlineData(10, 35, 34.2, 0)]
    public void ModifiedBinaryStaircaseEndsAtTheMidpointOfItsLatestBounds(double start, double threshold, double expected, int presses)
    {
        var helper = new ModifiedBinaryHelper(start);
        double? result = null;
        helper.TaskCompleted += (sender, value) => result = value;
        // The simulated subject reports flicker while the rate is below the threshold and fusion
        // at or above it.
        double? rate = start;
        int count = 0;
        // The 50-press cap ends the loop if the helper never raises TaskCompleted, so the test
        // fails instead of hanging.
        while (result == null && count < 50)
        {
            count++;
            // A null from NewRateForButtonPress keeps the previous rate for the next press.
            rate = helper.NewRateForButtonPress(rate < threshold ? ButtonPressEnum.FlickerOrDecrease : ButtonPressEnum.FusionOrIncrease, rate.Value) ?? rate;
        }

        Assert.Equal(expected, result.Value, 9);
        // A press count of zero means only the end value is checked, as in the second case.
        if (presses > 0)
        {
            Assert.Equal(presses, count);
        }
    }
}
