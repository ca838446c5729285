/*
 * Writes the full database as XML to a file on external storage, then opens the platform email
 * composer with that file attached. The file name carries the local time in yyyyMMdd_HHmmss form.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel.Communication;
using System;
using LorsaLio.FileOperations;

namespace FlickerFusionApp.Database.Export
{
public static class ExportHelper
{
    public static async void EmailXml()
    {
        string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
        string fileName = $@"ExportXml_{timestamp}.xml";
        IFileOperations fileOperator = DependencyService.Get<IFileOperations>();

        string path = await fileOperator.GetFullPathExternal(fileName);
        // With no usable path, the method stops before any database read, XML or email.
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        string xmlPayload = new XmlGenerator().GeneratedXml;
        fileOperator.WriteAllText(path, xmlPayload);

        // Without compose support, the file is still written but no email is offered.
        if (Email.Default.IsComposeSupported)
        {
            EmailMessage message = new EmailMessage
            {
                Subject = "Flicker Fusion Export",
                Body = "Here is the data export"
            };

            message.Attachments.Add(new EmailAttachment(path));

            await Email.Default.ComposeAsync(message);
        }
    }

}
}
