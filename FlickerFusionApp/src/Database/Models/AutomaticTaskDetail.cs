/*
 * Holds one automatic sweep as a SQLite row: sweep rate, starting rates, delay and two optional
 * results. It writes these six values as child XML elements in a fixed order, without Id, link or
 * Modified.
 */
using LorsaLio.Data;
using System.Xml.Linq;

namespace FlickerFusionApp.Database.Models
{
    public class AutomaticTaskDetail : IDataModel
    {
        /// <summary>
        /// Left at 0 on insert, SQLite assigns the next key.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Id { get; set; }

        public int BaseTaskDetailId { get; set; }

        public double SweepRate { get; set; }

        public double StartingFlickerRate { get; set; }

        /// <summary>
        /// Null while no flicker result is stored; its XML element is then empty rather than
        /// absent.
        /// </summary>
        public double? FlickerResult { get; set; }

        public double StartingFusionRate { get; set; }

        public double? FusionResult { get; set; }

        public double DelaySeconds { get; set; }

        public int Modified { get; set; }

        public XElement CreateXElement()
        {
            var rootElement = new XElement("AutomaticTaskDetail");
            rootElement.Add(new XElement("SweepRate", SweepRate));
            rootElement.Add(new XElement("StartingFlickerRate", StartingFlickerRate));
            rootElement.Add(new XElement("FlickerResult", FlickerResult));
            rootElement.Add(new XElement("StartingFusionRate", StartingFusionRate));
            rootElement.Add(new XElement("FusionResult", FusionResult));
            rootElement.Add(new XElement("DelaySeconds", DelaySeconds));

            return rootElement;
        }
    }
}
