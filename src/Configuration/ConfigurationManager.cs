/*
 * Reads a flat XML settings file into a string dictionary that Config.GetString looks up,
 * returning null for a missing key.
 */
using System.Linq;
using System.Xml.Linq;

namespace Configuration
{
    public static class ConfigurationManager
    {
        // Settings.xml: je Schlüssel ein Element unter dem Wurzelelement, z. B. <DbServer>...</DbServer>
        public static Models.Config LoadConfiguration(string path)
        {
            var config = new Models.Config();
            foreach (var element in XDocument.Load(path).Root.Elements())
            {
                // The key is the local name without its namespace; a repeated name overwrites the
                // earlier value, and Value joins the text of any nested elements.
                config.Werte[element.Name.LocalName] = element.Value;
            }
            return config;
        }
    }
}

namespace Configuration.Models
{
    public class Config
    {
        public System.Collections.Generic.Dictionary<string, string> Werte = new System.Collections.Generic.Dictionary<string, string>();

        public string GetString(string key)
        {
            string wert;
            return Werte.TryGetValue(key, out wert) ? wert : null;
        }
    }
}
