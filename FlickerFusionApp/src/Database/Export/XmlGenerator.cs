/*
 * Turns the database snapshot into one XML text. The constructor loads a DataTables copy and
 * builds the XML right away, so GeneratedXml is ready once construction ends. The tree has a
 * FlickerFusionApp root with one Subject element per subject. Each subject holds a TaskResults
 * element with its results, and each result holds its base detail plus, by task type, at most one
 * type-specific detail element.
 */
using System.Linq;
using System.Xml.Linq;
using FlickerFusionApp.Database.Models;
using FlickerFusionApp.Devices;

namespace FlickerFusionApp.Database.Export
{
public class XmlGenerator
{
    private readonly DataTables data;
    public string GeneratedXml { get; private set; }
        

    public XmlGenerator()
    {
        data = new DataTables();
        GenerateXml();
    }

    private void GenerateXml()
    {
        XDocument completeExport = new XDocument();
        XElement flickerFusionAppElement = new XElement("FlickerFusionApp");
        completeExport.Add(flickerFusionAppElement);

        foreach (Subject subject in data.Subjects)
        {
            XElement subjectElement = subject.CreateXElement();
            flickerFusionAppElement.Add(subjectElement);

            XElement taskResultsElement = new XElement("TaskResults");
            subjectElement.Add(taskResultsElement);
            // Results are matched to subjects by SubjectId, so a result whose SubjectId matches no
            // subject does not appear in the export.
            foreach (TaskResult taskResult in data.TaskResults.Where(tr => tr.SubjectId == subject.Id))
            {
                XElement taskResultElement = taskResult.CreateXElement();
                taskResultsElement.Add(taskResultElement);

                // First throws when no base detail row matches, which ends the whole export rather
                // than skipping this result.
                BaseTaskDetail baseTaskDetail = data.BaseTaskDetails.First(btd => btd.TaskResultId == taskResult.Id);

                XElement baseTaskDetailElement = baseTaskDetail.CreateXElement();
                taskResultElement.Add(baseTaskDetailElement);

                // Values that match no case below, such as NotSelected, leave the result with only
                // its base detail element.
                TaskTypes taskType = TaskTypesEnumHelper.GetTaskTypeForDatabaseString(taskResult.TaskType);
                switch (taskType)
                {
                    case TaskTypes.Adaptive:
                        AdaptiveTaskDetail adaptiveTaskDetail =
                            data.AdaptiveTaskDetails.FirstOrDefault(atd =>
                                atd.BaseTaskDetailId == baseTaskDetail.Id);
                        // With no matching row the null-conditional yields null, and
                        // XContainer.Add ignores null, so the detail element is simply left out.
                        taskResultElement.Add(adaptiveTaskDetail?.CreateXElement());
                        break;
                    case TaskTypes.Automatic:
                        AutomaticTaskDetail automaticTaskDetail =
                            data.AutomaticTaskDetails.FirstOrDefault(atd =>
                                atd.BaseTaskDetailId == baseTaskDetail.Id);
                        taskResultElement.Add(automaticTaskDetail?.CreateXElement());
                        break;
                    case TaskTypes.SelfControl:
                        SelfControlTaskDetail selfControlTaskDetail =
                            data.SelfControlTaskDetails.FirstOrDefault(sctd =>
                                sctd.BaseTaskDetailId == baseTaskDetail.Id);
                        taskResultElement.Add(selfControlTaskDetail?.CreateXElement());
                        break;
                    // Both simple task variants keep their details in the same SimpleTaskDetail
                    // table.
                    case TaskTypes.SimpleFlicker:
                    case TaskTypes.SimpleFusion:
                        SimpleTaskDetail simpleTaskDetail =
                            data.SimpleTaskDetails.FirstOrDefault(std =>
                                std.BaseTaskDetailId == baseTaskDetail.Id);
                        taskResultElement.Add(simpleTaskDetail?.CreateXElement());
                        break;
                }
            }
        }
        GeneratedXml = completeExport.ToString();
    }
}
}
