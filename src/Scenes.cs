/*
 * Keeps scenes in memory by name and gives string-keyed read and write access to a scene, its
 * units and the props of each. The data is loaded from XML through initScene, initUnit and
 * initProp. Each change writes the whole scene back through saveOrUpdate. Its update step searches
 * every *.xml file under Context.PROJECT_DIR for a setting/scenes/scene node with the same name
 * and rewrites or deletes it. When no such node is found, a new file is created for that scene.
 * Lookups use the dictionary indexer, so an unknown scene name throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Security;
namespace itask
{
    class Scenes
    {
        private static Dictionary<string, Scene> scenes = new Dictionary<string, Scene>();

        public static Scene getScene(String sceneName)
        {
            // Every accessor below goes through this indexer, so an unknown name throws
            // KeyNotFoundException rather than returning null.
            return scenes[sceneName];
        }

        public static void addScene(String name)
        {
            Scene scene = new Scene();
            scene.Name = name;
            // Reusing an existing name replaces that scene in memory with an empty one, and the
            // save then overwrites its XML node with no props and no units.
            scenes[name] = scene;
            saveOrUpdate(scene);
        }

        public static void addUnit(String sceneName, String unitName, String unitType)
        {
            Scene scene = getScene(sceneName);
            Unit unit = new Unit();
            unit.Name = unitName;
            unit.Type = unitType;
            scene.addUnit(unit);
            saveOrUpdate(scene);
        }

        public static String listScenes()
        {
            List<String> list = new List<String>();
            // Scenes flagged Removed stay in the dictionary but are left out of the list.
            foreach (String name in scenes.Keys)
            {
                if (!scenes[name].Removed) list.Add(name);
            }
            // Names are joined with "\n" in dictionary order. With no visible scenes the result is
            // "".
            return String.Join("\n", list.ToArray());
        }

        public static String readScene(String sceneName, String key)
        {
            // Only "name" is recognised. Any other key returns "".
            String value = "";
            Scene scene = getScene(sceneName);
            switch(key)
            {
                case "name":
                    value = scene.Name;
                    break;
            }
            return value;
        }

        public static void writeScene(String sceneName, String key, String value)
        {
            Scene scene = getScene(sceneName);
            switch (key)
            {
                case "removed":
                    // Boolean.Parse throws FormatException on anything but "true" or "false", in
                    // any case, and it does so before any save. Setting true deletes the scene
                    // node from its file. Setting false afterwards finds no node, so a fresh file
                    // is written.
                    scene.Removed = Boolean.Parse(value);
                    break;
                // Renaming first deletes the node under the old name from its file, then moves the
                // dictionary key, and the save below writes the scene under the new name.
                case "name":
                    // Renaming to the same name returns without saving.
                    if (sceneName.Equals(value))
                    {
                        return;
                    }
                    // Saving with Removed true deletes the node that still carries the old name.
                    scene.Removed = true;
                    saveOrUpdate(scene);
                    scenes.Remove(sceneName);
                    scene.Name = value;
                    scene.Removed = false;
                    // The save at the end writes the scene under the new name. Usually no node has
                    // that name, so a new file is created. An existing scene with the new name is
                    // replaced in the dictionary.
                    scenes[value] = scene;
                    break;
            }
            // This save also runs for unrecognised keys, rewriting the unchanged scene.
            saveOrUpdate(scene);
        }

        public static String listProps(String sceneName)
        {
            Scene scene = getScene(sceneName);
            return scene.listProps();
        }

        public static void writeProp(String sceneName, String key, String value)
        {
            Scene scene = getScene(sceneName);
            scene.setProp(key, value);
            saveOrUpdate(scene);
        }

        public static String readProp(String sceneName, String key)
        {
            String value = "";
            Scene scene = getScene(sceneName);
            // A missing prop key yields "", not an exception.
            if (scene.Props.ContainsKey(key))
            {
                value = scene.Props[key];
            }
            return value;
        }

        public static String listUnits(String sceneName)
        {
            Scene scene = getScene(sceneName);
            return scene.listUnits();
        }
        
        public static void writeUnit(String sceneName, String unitName, String key, String value)
        {
            Scene scene= getScene(sceneName);
            Unit unit = scene.getUnit(unitName);
            switch (key)
            {
                case "removed":
                    // A removed unit stays in scene.Units and is only left out when the scene is
                    // written to XML.
                    unit.Removed = Boolean.Parse(value);
                    break;
                case "name":
                    // The unit is keyed anew, so it is found under its new name.
                    scene.Units.Remove(unitName);
                    unit.Name = value;
                    scene.addUnit(unit);
                    break;
                case "type":
                    unit.Type = value;
                    break;
            }
            saveOrUpdate(scene);
        }

        public static String readUnit(String sceneName, String unitName, String key)
        {
            String value = "";
            Scene scene= getScene(sceneName);
            Unit unit = scene.getUnit(unitName);
            switch (key)
            {
                case "name":
                    value = unit.Name;
                    break;
                case "type":
                    // Appending "" turns a null Type into "".
                    value = unit.Type+"";
                    break;
            }
            return value;
        }

        public static String listUnitProps(String sceneName, String unitName)
        {
            Scene scene = getScene(sceneName);
            Unit unit = scene.getUnit(unitName);
            return unit.listProps();
        }

        public static void writeUnitProp(String sceneName, String unitName, String key, String value)
        {
            Scene scene = getScene(sceneName);
            Unit unit = scene.getUnit(unitName);
            unit.setProp(key, value);
            saveOrUpdate(scene);
        }

        public static String readUnitProp(String sceneName, String unitName, String key)
        {
            String value = "";
            Scene scene = getScene(sceneName);
            Unit unit = scene.getUnit(unitName);
            if (unit.Props.ContainsKey(key))
            {
                value = unit.Props[key];
            }
            return value;
        }

        /// <summary>
        /// A missing props node leaves the scene unchanged. A prop element without a name attribute
        /// throws NullReferenceException and stops the load.
        /// </summary>
        public static void initProp(Scene scene, XmlNode root)
        {
            XmlNode propsNode = root.SelectSingleNode("props");
            if (null == propsNode) return;
            XmlNodeList propNodes = (propsNode).SelectNodes("prop");
            foreach (XmlNode propNode in propNodes)
            {
                // Values go through Util.render on load. Names and values are escaped when they
                // are written back into the XML.
                scene.setProp(propNode.Attributes["name"].Value, Util.render(propNode.InnerText));
            }
        }

        public static void initProp(Unit unit, XmlNode root)
        {
            XmlNode propsNode = root.SelectSingleNode("props");
            if (null == propsNode) return;
            XmlNodeList propNodes = (propsNode).SelectNodes("prop");
            foreach (XmlNode propNode in propNodes)
            {
                unit.setProp(propNode.Attributes["name"].Value, Util.render(propNode.InnerText));
            }
        }

        public static void initUnit(Scene scene, XmlNode root)
        {
            XmlNode unitsNode = root.SelectSingleNode("units");
            if (null == unitsNode) return;
            XmlNodeList unitNodes = (unitsNode).SelectNodes("unit");
            foreach (XmlNode unitNode in unitNodes)
            {
                Unit unit = new Unit();
                // A unit node without a name child or a type attribute throws
                // NullReferenceException.
                unit.Name = unitNode.SelectSingleNode("name").InnerText;
                unit.Type = unitNode.Attributes["type"].Value;
                initProp(unit, unitNode);
                scene.addUnit(unit);
            }
        }

        /// <summary>
        /// root must be the element that holds scenes, such as setting. When names repeat across
        /// calls, the scene loaded last replaces the earlier one.
        /// </summary>
        public static void initScene(XmlNode root)
        {
            XmlNode scenesNode = root.SelectSingleNode("scenes");
            if (null == scenesNode) return;
            XmlNodeList sceneNodes = scenesNode.SelectNodes("scene");
            foreach (XmlNode sceneNode in sceneNodes)
            {
                String sceneName = sceneNode.SelectSingleNode("name").InnerText;
                Scene scene = new Scene();
                scene.Name = sceneName;
                initProp(scene, sceneNode);
                initUnit(scene, sceneNode);
                scenes[sceneName] = scene;
            }
        }

        /// <summary>
        /// Returns true when a matching node was rewritten or deleted and its file saved. It also
        /// returns true for a removed scene, so that saveOrUpdate never creates a file for it.
        /// </summary>
        private static bool update(Scene scene)
        {
            // Files in subdirectories are searched as well.
            String[] files = Directory.GetFiles(Context.PROJECT_DIR, "*.xml", SearchOption.AllDirectories);
            bool exist = false;
            foreach (String pfile in files)
            {
                XmlDocument doc = new XmlDocument();
                // A malformed file throws here. The exception reaches saveOrUpdate's catch, so the
                // save is abandoned even if a later file holds the scene.
                doc.Load(pfile);
                XmlNode setting = doc.SelectSingleNode("setting");
                // A file without setting/scenes is passed over.
                XmlNode sceneNodes = null == setting ? null : setting.SelectSingleNode("scenes");
                if (null == sceneNodes) continue;
                XmlNodeList sceneList = sceneNodes.SelectNodes("scene");
                foreach (XmlNode sceneNode in sceneList)
                {
                    String sceneName = sceneNode.SelectSingleNode("name").InnerText;
                    if (sceneName.Equals(scene.Name))
                    {
                        exist = true;
                        if (scene.Removed)
                        {
                            // The file is still saved below because exist is already true.
                            sceneNodes.RemoveChild(sceneNode);
                            break;
                        }
                        // Props and units are rebuilt entirely from memory and escaped, so a prop
                        // "a" with the value "x<y" is written as <prop name="a">x&lt;y</prop>.
                        String propStr = "";
                        foreach(String name in scene.Props.Keys){
                            propStr += "<prop name=\"" + SecurityElement.Escape(name) + "\">"+SecurityElement.Escape(scene.Props[name])+"</prop>";
                        }
                        String unitStr = "";
                        foreach (Unit unit in scene.Units.Values)
                        {
                            if (unit.Removed) continue;
                            String unitPropStr = "";
                            foreach(String name in unit.Props.Keys){
                                unitPropStr += "<prop name=\"" + SecurityElement.Escape(name) + "\">"+SecurityElement.Escape(unit.Props[name])+"</prop>";
                            }
                            unitStr += "<unit type=\"" + SecurityElement.Escape(unit.Type) + "\"><name>" + SecurityElement.Escape(unit.Name) + "</name><props>"+unitPropStr+"</props></unit>";
                        }
                        // Setting InnerXml replaces all children of the scene element.
                        sceneNode.InnerXml = "<name>" + SecurityElement.Escape(scene.Name) + "</name><props>"+propStr+"</props><units>" + unitStr + "</units>";
                        break;
                    }
                }
                if (exist)
                {
                    doc.Save(pfile);
                    // Only the first file holding the name is changed. Later files with the same
                    // scene name are left as they were.
                    break;
                }
            }
            // A removed scene that was not found still counts as handled, so no new file is
            // written.
            if (scene.Removed) exist = true;
            return exist;
        }

        /// <summary>
        /// Every exception is logged, not thrown; the change stays in memory.
        /// </summary>
        private static void saveOrUpdate(Scene scene)
        {
            try
            {
                if (!update(scene))
                {
                    //property merging
                    String propStr = "";
                    foreach(String name in scene.Props.Keys){
                        propStr += "<prop name=\"" + SecurityElement.Escape(name) + "\">"+SecurityElement.Escape(scene.Props[name])+"</prop>";
                    }
                    String unitStr = "";
                    foreach (Unit unit in scene.Units.Values)
                    {
                        if (unit.Removed) continue;
                        String unitPropStr = "";
                        foreach (String name in unit.Props.Keys)
                        {
                            unitPropStr += "<prop name=\"" + SecurityElement.Escape(name) + "\">" + SecurityElement.Escape(unit.Props[name]) + "</prop>";
                        }
                        unitStr += "<unit type=\"" + SecurityElement.Escape(unit.Type) + "\"><name>" + SecurityElement.Escape(unit.Name) + "</name><props>" + unitPropStr + "</props></unit>";
                    }
                    // The scene name goes into the file name as it is, so scene "lobby" is written
                    // to PROJECT_DIR/场景-lobby.xml.
                    String path = Context.PROJECT_DIR + "/场景-" + scene.Name + ".xml";
                    // The new document has empty monitors, profiles and tasks sections around the
                    // single scene. This lets later update and init calls read it like any other
                    // setting file.
                    Files.writeFile(path, "<?xml version=\"1.0\" encoding=\"utf-8\" ?><setting><monitors></monitors><profiles></profiles><scenes><scene><name>" + SecurityElement.Escape(scene.Name) + "</name><props>"+propStr+"</props><units>" + unitStr + "</units></scene></scenes><tasks></tasks></setting>", false, "UTF-8");
                }
            }
            catch (Exception e)
            {
                // The error is logged and swallowed. The in-memory change stays while the file
                // keeps its old content.
                Logger.Error(typeof(Scenes), "scene[" + scene.Name + "] saveOrUpdate failed", e);
            }
        }
    }
}
