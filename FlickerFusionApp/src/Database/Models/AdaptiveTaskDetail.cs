/*
 * Stores one adaptive-task setting as a SQLite row. Its XML form holds only the starting frequency
 * and leaves out Id, BaseTaskDetailId and Modified.
 */
using LorsaLio.Data;
using System.Xml.Linq;

namespace FlickerFusionApp.Database.Models
{
    public class AdaptiveTaskDetail : IDataModel
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Id { get; set; }

        public int BaseTaskDetailId { get; set; }

        public double StartingFrequency { get; set; }

        public int Modified { get; set; }

        public XElement CreateXElement()
        {
            var rootElement = new XElement("AdaptiveTaskDetail");
            rootElement.Add(new XElement("StartingFrequency", StartingFrequency));

            return rootElement;
        }
    }
}
