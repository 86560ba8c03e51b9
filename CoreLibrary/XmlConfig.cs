/*
 * Reads and writes named settings in an XML file where each setting element carries a name
 * attribute and a value child. Each call loads the whole file, and a write saves the whole
 * document back.
 */
namespace CoreLibrary
{
    using System;
    using System.Xml;

    public class XmlConfig
    {
        protected static string ReadSettingNode(string xmlPath, string rootNodePath, string settingName)
        {
            var xDoc = new XmlDocument();
            xDoc.Load(xmlPath);

            // A setting that is absent yields null rather than an empty string.
            var node = xDoc.SelectSingleNode(rootNodePath + "/setting[@name='" + settingName + "']/value");
            if (node == null)
            {
                return null;
            }

            return node.InnerText;
        }

        protected static void WriteSettingNode(string xmlPath, string rootNodePath, string settingName, string value)
        {
            var xDoc = new XmlDocument();
            xDoc.Load(xmlPath);

            var node = xDoc.SelectSingleNode(rootNodePath + "/setting[@name='" + settingName + "']/value");
            // A missing setting is appended as a new element under the root node, and an existing
            // one is updated in place.
            if (node == null)
            {
                var rootNode = xDoc.CreateElement("setting");
                rootNode.SetAttribute("name", settingName);
                rootNode.SetAttribute("serializeAs", "String");

                var valueNode = xDoc.CreateElement("value");
                valueNode.InnerText = value;
                rootNode.AppendChild(valueNode);

                // If rootNodePath matches nothing, SelectSingleNode returns null and this line
                // throws before the file is saved.
                xDoc.SelectSingleNode(rootNodePath).AppendChild(rootNode);
            }
            else
            {
                node.InnerText = value;
            }

            xDoc.Save(xmlPath);
        }
    }
}
