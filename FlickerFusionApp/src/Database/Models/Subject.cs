/*
 * SQLite row for a test subject. The same name-joining rule gives both its list label and its
 * ToString, and the subject can turn itself into an XML element for the export.
 */
using System.Xml.Linq;
using LorsaLio.Data;
using SQLite;

namespace FlickerFusionApp.Database.Models
{
public class Subject : IDataModel
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public string LastName { get; set; }
    public string FirstName { get; set; }
    public string Identifier { get; set; }
    public int Modified { get; set; }

    /// <summary>
    /// Ignore keeps this derived label out of the table's columns.
    /// </summary>
    [Ignore]
    public string NameForListView => ToString();

    /// <summary>
    /// Joins the non-empty parts and skips the rest. For example, "L", "F", "7" gives "L, F [7]";
    /// "L", "", "7" gives "L [7]"; "", "", "7" gives "7"; and all-empty gives an empty string.
    /// </summary>
    public static string CreateDisplayName(string lastName, string firstName, string identifier)
    {
        string displayName = string.Empty;
        if (!string.IsNullOrEmpty(lastName))
        {
            displayName += lastName;
        }

        if (!string.IsNullOrEmpty(firstName))
        {
            if (!string.IsNullOrEmpty(displayName))
            {
                displayName += ", ";
            }

            displayName += firstName;
        }

        if (!string.IsNullOrEmpty(identifier))
        {
            if (!string.IsNullOrEmpty(displayName))
            {
                displayName = $"{displayName} [{identifier}]";
            }
            else
            {
                displayName = $"{identifier}";
            }
        }

        return displayName;
    }

    public override string ToString()
    {
        return CreateDisplayName(LastName, FirstName, Identifier);
    }
        
    /// <summary>
    /// Only the three name fields are exported; a null value becomes an empty element.
    /// </summary>
    public XElement CreateXElement()
    {
        // in lieu of reflection.
        XElement subjectXmlElement = new XElement("Subject");
        subjectXmlElement.Add(new XElement("FirstName", FirstName));
        subjectXmlElement.Add(new XElement("LastName", LastName));
        subjectXmlElement.Add(new XElement("Identifier", Identifier));
        return subjectXmlElement;
    }
}
}
