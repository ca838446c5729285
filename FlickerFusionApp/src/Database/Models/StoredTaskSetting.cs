/*
 * SQLite row holding one saved task setting. Its key is not auto-incremented, so the Id set in
 * code is the one stored. The frequency and delay fields are nullable and can be empty.
 */
using LorsaLio.Data;
using SQLite;

namespace FlickerFusionApp.Database.Models;

public class StoredTaskSetting : IDataModel
{
    [PrimaryKey]
    public int Id { get; set; }

    public string TaskType { get; set; }
    public string Stimulus { get; set; }
    public int Luminance { get; set; }
    public double? StartingFrequency { get; set; }
    public double? SweepRate { get; set; }
    public double? DelaySeconds { get; set; }
    public double? StartingFlickerFrequency { get; set; }
    public double? StartingFusionFrequency { get; set; }
    public int Modified { get; set; }
}
