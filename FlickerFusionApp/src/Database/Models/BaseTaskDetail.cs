/*
 * Stores one task's stimulus and luminance as a SQLite row tied to TaskResultId. Its XML form
 * holds just those two values.
 */
using LorsaLio.Data;
using System.Xml.Linq;

namespace FlickerFusionApp.Database.Models
{
    public class BaseTaskDetail : IDataModel
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Id { get; set; }

        public int TaskResultId { get; set; }

        public string Stimulus { get; set; }

        public int Luminance { get; set; }

        public int Modified { get; set; }

        public XElement CreateXElement()
        {
            var rootElement = new XElement("BaseTaskDetail");
            // A null Stimulus yields an empty element.
            rootElement.Add(new XElement("Stimulus", Stimulus));
            rootElement.Add(new XElement("Luminance", Luminance));

            return rootElement;
        }
    }
}
