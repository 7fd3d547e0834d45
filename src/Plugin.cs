/*
 * Wraps one plugin DLL loaded through reflection. Initialize pads the selector, creates the
 * plugin's onyx.onyxPlugin instance, reads its name, author and version fields, runs Init, and
 * prepares an argument array sized to Exec. CallPlugin then invokes Exec with the arguments that
 * the dispatcher has filled in.
 */
using System;
using System.Reflection;
using System.Xml;

namespace onyx {
    public class Plugin {

        public object objP;
        public object[] param, obparams;
        public Assembly a;
        public MethodInfo mi, ini;
        public FieldInfo fi;
        public Type t;
        public String selector, version, author, name, path, cmdString, cpMsg, plugsPath;
        public XmlDocument settings;
        public XmlNode mainNode;
        public XmlNode gDefs;

        public Plugin() {}

        /// <summary>
        /// Path and selector must be set beforehand. Padding turns selector "5" into "05" so it
        /// matches two-digit command prefixes.
        /// </summary>
        public void Initialize(Object[] opar) {

            // The shared arguments are wrapped, so Init receives them as one object-array
            // parameter.
            this.obparams = new object[] { opar };

            if (selector.Length < 2) {
                selector = "0" + selector;
            }

            a = Assembly.LoadFrom(path);

            t = a.GetType("onyx.onyxPlugin");
            objP = Activator.CreateInstance(t);

            fi = t.GetField("name");
            name = fi.GetValue(objP).ToString();

            fi = t.GetField("author");
            author = fi.GetValue(objP).ToString();

            fi = t.GetField("version");
            version = fi.GetValue(objP).ToString();

            ini = t.GetMethod("Init");
            ini.Invoke(objP, obparams);

            mi = t.GetMethod("Exec");
            settings = new XmlDocument();

            param = new object[mi.GetParameters().Length];
            param[0] = cmdString;
            cpMsg = "";
        }

        /// <summary>
        /// Returns Exec's result, which the caller speaks.
        /// </summary>
        public String CallPlugin() {
            return (String)mi.Invoke(objP, param);
        }

    }
}
