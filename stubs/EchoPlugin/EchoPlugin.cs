// Sample plug-in, standing in for the third-party plug-ins that onyx loads from plugins/.
using System;
using System.Xml;

namespace onyx {
    public class onyxPlugin {

        public String name = "echo";
        public String author = "onyx";
        public String version = "1.0";
        public String selector = "9";

        public void Init(Object[] p) {
            XmlDocument grm = (XmlDocument)p[3];

            if (grm.SelectSingleNode("/GRAMMAR/RULE[@ID='" + selector + "']") == null) {
                XmlElement rule = grm.CreateElement("RULE");
                rule.SetAttribute("ID", selector);
                rule.SetAttribute("TOPLEVEL", "ACTIVE");
                rule.InnerXml = "<P>echo</P><DICTATION MAX=\"INF\" />";
                grm.DocumentElement.AppendChild(rule);
            }
        }

        public String Exec(String cmdString, String[] args, String text) {
            return text.Remove(0, "echo ".Length);
        }
    }
}
