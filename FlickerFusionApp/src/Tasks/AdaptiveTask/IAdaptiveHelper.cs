/*
 * Adaptive-task logic: each button press and the current flash rate give a new rate or null, and
 * completion is raised with a double.
 */
using System;
using FlickerFusionApp.Devices;

namespace FlickerFusionApp.Tasks.AdaptiveTask
{
public interface IAdaptiveHelper
{
    event EventHandler<double> TaskCompleted;
    double? NewRateForButtonPress(ButtonPressEnum buttonPressed, double flashRate);
}
}
