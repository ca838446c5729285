/*
 * Adds an extension that returns the DescriptionAttribute text of an enum-like value, or its name
 * when it has none.
 */
using System.Linq;
using System.Reflection;
using System.ComponentModel;

namespace EvsaTo
{
    internal static class ExtensionMethods
    {
        public static string DescriptionAttr<T>(this T source)
        {
            // source's ToString must name a single declared field; otherwise fi is null and the
            // next line throws.
            FieldInfo fi                 = source.GetType().GetField(source.ToString());
            DescriptionAttribute[] attrs = (DescriptionAttribute[]) fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            return attrs.Any() ? attrs[0].Description : source.ToString();
        }
    }
}
