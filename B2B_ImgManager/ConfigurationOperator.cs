using System.IO;
using System.Xml;

namespace B2B_ImgManager
{
    /// <summary>
    /// 配置文件操作: the appSettings of one .config file. Each SetAppSetting saves the file, creating it
    /// when it is missing.
    /// </summary>
    public class ConfigurationOperator
    {
        string configPath;

        public ConfigurationOperator(string configPath)
        {
            this.configPath = configPath;
        }

        /// <summary>
        /// 设置appSettings: changes the value of key, or adds it.
        /// </summary>
        public void SetAppSetting(string key, string value)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            if (File.Exists(configPath)) doc.Load(configPath);
            else doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n</configuration>\n");
            XmlElement settings = doc.DocumentElement["appSettings"];
            if (settings == null) settings = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("appSettings"));
            XmlElement add = null;
            foreach (XmlNode node in settings.ChildNodes)
                if (node is XmlElement && node.Name == "add" && ((XmlElement)node).GetAttribute("key") == key) add = (XmlElement)node;
            if (add == null)
            {
                add = doc.CreateElement("add");
                add.SetAttribute("key", key);
                settings.AppendChild(add);
            }
            add.SetAttribute("value", value);
            doc.Save(configPath);
        }
    }
}
