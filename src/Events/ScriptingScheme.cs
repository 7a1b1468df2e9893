/*
 * Holds a named scripting setup: a script file path, names of assemblies to reference, and maps
 * from controls to event-handler method names. It reads and writes this as XML. The XML
 * constructor resolves each map's control through GuiManager by a path split on ';', so those
 * controls must already exist when a scheme is loaded. Serialize writes the same element and
 * attribute names back and joins each control's path with ';'.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using Miyagi.Controls;
using Miyagi.Core;
using Miyagi.Serialization;

namespace Miyagi.Events
{
    public class ScriptingScheme : ISerializable, INamable
    {
        public ScriptingScheme(String name)
        {
            Name = name;
            ReferencedAssemblies = new List<String>();
            ScriptMaps = new Collection<ScriptMap>();
        }

        /// <summary>
        /// A Name attribute and a FilePath element are required, because their values are read
        /// without a null check. The ReferencedAssemblies and ScriptMaps sections may be absent.
        /// </summary>
        public ScriptingScheme(XmlNode node) : this(node.Attributes["Name"].Value)
        {
            FilePath = node.SelectSingleNode("FilePath").InnerText;

            XmlNode referencesNode = node.SelectSingleNode("ReferencedAssemblies");
            if (referencesNode != null)
            {
                // Each child node is taken as a reference regardless of its tag, and each must
                // carry a Name attribute.
                referencesNode = referencesNode.FirstChild;
                while (referencesNode != null)
                {
                    ReferencedAssemblies.Add(referencesNode.Attributes["Name"].Value);
                    referencesNode = referencesNode.NextSibling;
                }
            }

            XmlNode mapsNode = node.SelectSingleNode("ScriptMaps");
            if (mapsNode != null)
            {
                mapsNode = mapsNode.FirstChild;
                while (mapsNode != null)
                {
                    // Example: a Control attribute "Window1;Button2" becomes the path Window1,
                    // Button2 handed to GetControlByPath.
                    ScriptMap map = new ScriptMap(GuiManager.Singleton.GetControlByPath(mapsNode.Attributes["Control"].Value.Split(';')));

                    XmlNode methodsNode = mapsNode.SelectSingleNode("EventMethods");
                    if (methodsNode != null)
                    {
                        methodsNode = methodsNode.FirstChild;
                        while (methodsNode != null)
                        {
                            // Repeated event and method pairs are dropped by SetEventMethod.
                            map.SetEventMethod(methodsNode.Attributes["Event"].Value, methodsNode.Attributes["Method"].Value);
                            methodsNode = methodsNode.NextSibling;
                        }
                    }
                    ScriptMaps.Add(map);
                    mapsNode = mapsNode.NextSibling;
                }

            }
        }

        public class ScriptMap
        {
            public ScriptMap(BaseControl control)
            {
                Control = control;
                EventMethods = new Collection<KeyValuePair<string, string>>();
            }

            public BaseControl Control { get; private set; }
            public Collection<KeyValuePair<string, string>> EventMethods { get; private set; }

            /// <summary>
            /// Duplicates are judged on the whole pair, so one event may map to several methods,
            /// but the same event and method pair is stored only once.
            /// </summary>
            public void SetEventMethod(string eventName, string methodName)
            {
                var pair = new KeyValuePair<string, string>(eventName, methodName);

                if (!EventMethods.Contains(pair))
                {
                    EventMethods.Add(pair);
                }
            }
        }


        public String FilePath { get; set; }
        public String Name { get; private set; }
        public List<String> ReferencedAssemblies { get; private set; }
        public Collection<ScriptMap> ScriptMaps { get; private set; }

        public void Serialize(XmlTextWriter xtw)
        {
            // The output mirrors what the XML constructor reads, so a written scheme can be loaded
            // back; empty lists still produce their wrapper elements.
            xtw.WriteStartElement("ScriptingScheme");
            xtw.WriteAttributeString("Name", Name);

            xtw.WriteElementString("FilePath", FilePath);

            xtw.WriteStartElement("ReferencedAssemblies");
            foreach (String assemblyName in ReferencedAssemblies)
            {
                xtw.WriteStartElement("ReferencedAssembly");
                xtw.WriteAttributeString("Name", assemblyName);
                xtw.WriteEndElement();
            }
            xtw.WriteEndElement();

            xtw.WriteStartElement("ScriptMaps");

            foreach (ScriptMap map in ScriptMaps)
            {
                xtw.WriteStartElement("ScriptMap");
                // Joined with ';' to match the Split(';') used when loading.
                xtw.WriteAttributeString("Control", String.Join(";", map.Control.GetPath()));

                xtw.WriteStartElement("EventMethods");
                foreach (KeyValuePair<String, String> method in map.EventMethods)
                {
                    xtw.WriteStartElement("EventMethod");
                    xtw.WriteAttributeString("Event", method.Key);
                    xtw.WriteAttributeString("Method", method.Value);
                    xtw.WriteEndElement();
                }
                xtw.WriteEndElement();

                xtw.WriteEndElement();
            }

            // Closes ScriptMaps; the next end element closes the ScriptingScheme element.
            xtw.WriteEndElement();


            xtw.WriteEndElement();
        }
    }
}
