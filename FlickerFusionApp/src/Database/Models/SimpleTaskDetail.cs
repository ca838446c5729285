/*
 * SQLite row holding a simple flicker or fusion task's extra details, tied to its base detail row
 * by BaseTaskDetailId, and able to turn itself into an XML element for the export.
 */
using System.Xml.Linq;
using LorsaLio.Data;
using SQLite;

namespace FlickerFusionApp.Database.Models;

public class SimpleTaskDetail : IDataModel
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public int BaseTaskDetailId { get; set; }
    public double SweepRate { get; set; }
    public double StartingFrequency { get; set; }
    public int Modified { get; set; }
        
    public XElement CreateXElement()
    {
        // in lieu of reflection.
        XElement simpleTaskDetailXmlElement = new XElement("SimpleTaskDetail");
        // Only the two frequency values are written, in this order; the key, the link and Modified
        // stay out.
        simpleTaskDetailXmlElement.Add(new XElement("SweepRate", SweepRate));
        simpleTaskDetailXmlElement.Add(new XElement("StartingFrequency", StartingFrequency));

        return simpleTaskDetailXmlElement;
    }
}
