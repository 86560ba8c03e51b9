/*
 * Uses reflection over an object's public properties to prepare, fill in and describe item
 * records. InitItem turns null strings into empty ones and marks each writable double property
 * whose name starts with Auth with -1.0. DuplicateAuth later replaces that marker with the value
 * of the property with the same name minus Auth, so it relies on InitItem having run first.
 * ItemToString builds a one-line summary of the item.
 */
using System;
using System.Text;

namespace CoreLibrary.ShiftOrm
{
    public static class ItemTools
    {
        public static void DuplicateAuth(object item)
        {
            var type = item.GetType();

            foreach (var pinfo in type.GetProperties())
            {
                if (pinfo.PropertyType != typeof (double) || !pinfo.Name.StartsWith("Auth"))
                {
                    continue;
                }

                var value = (double) pinfo.GetValue(item, null);

                // Matches the -1.0 marker within 0.01, so an AuthPrice still at -1.0 takes the
                // value of Price; every occurrence of Auth in the name is removed, not only the
                // prefix.
                if (Math.Abs(value - -1.0) < 0.01)
                {
                    var name = pinfo.Name.Replace("Auth", "");
                    var strValue = type.GetProperty(name).GetValue(item, null);

                    pinfo.SetValue(item, strValue, null);
                }
            }
        }

        public static void InitItem(object item)
        {
            var type = item.GetType();

            foreach (var pinfo in type.GetProperties())
            {
                if (!pinfo.CanWrite)
                {
                    continue;
                }

                if (pinfo.PropertyType == typeof(string))
                {
                    var value = (string) pinfo.GetValue(item, null);

                    if (string.IsNullOrEmpty(value))
                    {
                        pinfo.SetValue(item, "", null);
                    }
                }

                // Overwrites any existing value, not only unset ones.
                if (pinfo.PropertyType == typeof(double) && pinfo.Name.StartsWith("Auth"))
                {
                    pinfo.SetValue(item, -1.0, null);
                }
            }
        }

        public static string ItemToString(object item)
        {
            var sb = new StringBuilder();

            var type = item.GetType();

            // Only non-empty strings and doubles that CommonTools.IsDoubleZero does not treat as
            // zero are written, each as "Name: value; ". A Title of Door gives "Title: Door; ",
            // and properties of other types are left out.
            foreach (var pinfo in type.GetProperties())
            {
                if (pinfo.Name == "UnitName")
                {
                    continue;
                }

                var pvalue = pinfo.GetValue(item, null);

                var value = pvalue as string;
                if (!string.IsNullOrEmpty(value))
                {
                    sb.Append(pinfo.Name).Append(": ").Append(value).Append("; ");
                }

                if (pvalue is double)
                {
                    var dvalue = (double) pvalue;
                    if (!CommonTools.IsDoubleZero(dvalue))
                    {
                        // ReSharper disable once LocalizableElement
                        sb.Append(pinfo.Name).Append(": ").Append(CommonTools.DoubleToStr(dvalue)).Append("; ");
                    }
                }
            }

            return sb.ToString();
        }
    }
}
