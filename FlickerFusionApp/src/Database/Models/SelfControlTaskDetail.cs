/*
 * SQLite row holding the self-control task's extra detail, tied to its base detail row by
 * BaseTaskDetailId, and able to turn itself into an XML element for the export.
 */
using System.Xml.Linq;
using LorsaLio.Data;
using SQLite;

namespace FlickerFusionApp.Database.Models;

public class SelfControlTaskDetail :  IDataModel
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public int BaseTaskDetailId { get; set; }
    public double StartingFrequency { get; set; }
    public int Modified { get; set; }
        
    public XElement CreateXElement()
    {
        // in lieu of reflection.
        XElement selfControlTaskDetailXmlElement = new XElement("SelfControlTaskDetail");
        // Only StartingFrequency goes into the XML; the key, the link and Modified stay out.
        selfControlTaskDetailXmlElement.Add(new XElement("StartingFrequency", StartingFrequency));

        return selfControlTaskDetailXmlElement;
    }
}
