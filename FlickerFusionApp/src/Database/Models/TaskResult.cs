/*
 * SQLite row for one finished task, linked to its subject by SubjectId. Ignored properties derive
 * display strings from the stored type, timestamp and frequency, and the XML export reuses the
 * type and frequency strings.
 */
using System.Xml.Linq;
using FlickerFusionApp.Devices;
using LorsaLio.Data;
using SQLite;

namespace FlickerFusionApp.Database.Models;

public class TaskResult : IDataModel
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public int SubjectId { get; set; }

    public string TaskType { get; set; }
    /// <summary>
    /// Stored as a Unix timestamp and converted through DataHelpers.ConvertFromUnixTimestamp
    /// wherever it is shown.
    /// </summary>
    public int CompletionTime { get; set; }
    public double? ResultFrequency { get; set; }
    public int Modified { get; set; }

    /// <summary>
    /// The Ignore members below are computed on each read and are not stored as columns.
    /// </summary>
    [Ignore]
    public string TaskTypeDisplay => TaskTypesEnumHelper.GetHumanReadableStringForDatabaseString(TaskType);
        
    [Ignore]
    public string CompletionTimeDisplay => DataHelpers.ConvertFromUnixTimestamp(CompletionTime).ToShortDateString();

    [Ignore]
    public string ResultFrequencyDisplay => FlickerFusionViewModel.CreateFrequencyStringWithUnits(ResultFrequency);

    public override string ToString()
    {
        return TaskType + " " + DataHelpers.ConvertFromUnixTimestamp(CompletionTime).ToString() + " " + ResultFrequency;
    }

    public XElement CreateXElement()
    {
        // in lieu of reflection.
        XElement taskResultXmlElement = new XElement("TaskResult");

        // The XML uses the full date-time string, whereas CompletionTimeDisplay keeps only the
        // short date.
        string date = DataHelpers.ConvertFromUnixTimestamp(CompletionTime).ToString();
        // The XML gets the human-readable type, not the stored database string.
        taskResultXmlElement.Add(new XElement("TaskType", TaskTypeDisplay));
        taskResultXmlElement.Add(new XElement("CompletionTime", date));
        taskResultXmlElement.Add(new XElement("ResultFrequency", ResultFrequencyDisplay));

        return taskResultXmlElement;
    }
}
