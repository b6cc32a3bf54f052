using System;
using System.Linq;
using System.IO;
using System.Security;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Collections.Generic;

namespace itask
{
	internal class Profiles
	{

		private static Dictionary<string, Profile> profiles = new Dictionary<string, Profile>();

		public static void initProfile(XmlNode root)
		{
			XmlNode profilesNode = root.SelectSingleNode("profiles");
			if (null == profilesNode) // 无配置
				return;

			XmlNodeList pNodes = profilesNode.SelectNodes("profile");
			Profile profile;
			foreach (XmlNode pNode in pNodes)
			{
				profile = new Profile();
				// Every profile node must carry a global attribute and enabled, name, op, value
				// and task children; a missing one throws.
				profile.Global = pNode.Attributes["global"].Value;
				profile.Enabled = bool.Parse(pNode.SelectSingleNode("enabled").InnerText);
				profile.Name = pNode.SelectSingleNode("name").InnerText;
				profile.Op = pNode.SelectSingleNode("op").InnerText;
				profile.Value = Util.render(pNode.SelectSingleNode("value").InnerText);
				profile.TaskName = pNode.SelectSingleNode("task").InnerText;
				// A later profile with the same name replaces an earlier one.
				profiles[profile.Name] = profile;

                // Runs once per loaded profile, so PENABLED reflects every profile read so far.
                fireEnabled();
            }
		}

		public static string listProfiles()
		{
			List<string> pnames = new List<string>();
			foreach (Profile profile in profiles.Values)
			{
				// Profiles flagged removed stay in the dictionary but are left out of the list.
				if (!(profile.Removed))
				{
					pnames.Add(profile.Name);
				}
			}
			return String.Join("\n", pnames.ToArray());
		}

		private static Profile getProfile(String profileName)
		{
			// Throws KeyNotFoundException for an unknown name.
			return profiles[profileName];
		}

		public static void addProfile(string name, string global, string op, string value, string taskName)
		{
			Profile profile = new Profile();
			profile.Name = name;
			profile.Global = global;
			profile.Op = op;
			profile.Value = value;
			profile.TaskName = taskName;
			profiles[name] = profile;

            fireEnabled();

            saveOrUpdate(profile);
		}

		public static string readProfile(string profileName, string key)
		{
			string value = "";
			Profile profile = getProfile(profileName);
			switch (key)
			{
				case "name":
					value = profile.Name;
					break;
				case "global":
					value = profile.Global;
					break;
				case "op":
					value = profile.Op;
					break;
				case "value":
					value = profile.Value;
					break;
				case "task":
					value = profile.TaskName;
					break;
				case "enabled":
					value = profile.Enabled ? "true" : "false";
					break;
				default:
					break;
			}
			return value;
		}

		public static void writeProfile(string profileName, string key, string value)
		{
            Profile profile = getProfile(profileName);
            switch (key)
            {
                case "removed":
                    // bool.Parse throws on anything but true or false, ignoring case.
                    profile.Removed = bool.Parse(value);
                    fireEnabled();
                    break;
                case "name":
                    // 如果改名了, 则删除再新增
                    if (profileName.Equals(value))
                    {
                        return;
                    }
                    // Marking the old entry removed and saving first deletes it from the project
                    // file under the old name; the profile is then re-keyed and saved again under
                    // the new name.
                    profile.Removed = true;
                    saveOrUpdate(profile);
                    profiles.Remove(profileName);
                    profile.Name = value;
                    profile.Removed = false;
                    profiles[value] = profile;
                    break;
                case "global":
                    profile.Global = value;
                    break;
                case "op":
                    profile.Op = value;
                    break;
                case "value":
                    profile.Value = value;
                    break;
                case "task":
                    profile.TaskName = value;
                    break;
                case "enabled":
                    profile.Enabled = bool.Parse(value);
                    fireEnabled();
                    break;
                default:
                    break;
            }
            saveOrUpdate(profile);
        }

		/// <summary>
		/// Scans every XML file under the project directory and rewrites only the first file
		/// holding a profile with this name. Returns false when none matched and the profile is not
		/// removed.
		/// </summary>
		private static bool update(Profile profile)
		{
			string[] xmlFiles = Directory.GetFiles(Context.PROJECT_DIR, "*.xml", SearchOption.AllDirectories);
            bool exist = false;
			foreach (string file in xmlFiles)
			{
				XmlDocument document = new XmlDocument();
				document.Load(file);
				XmlNode root = document.SelectSingleNode("setting");
				// A file that is no setting or holds no profiles is passed over.
				XmlNode profilesNode = null == root ? null : root.SelectSingleNode("profiles");
				if (null == profilesNode) continue;
				XmlNodeList profileNodes = profilesNode.SelectNodes("profile");
				foreach (XmlNode profileNode in profileNodes)
				{
					string name = profileNode.SelectSingleNode("name").InnerText;
					if (name.Equals(profile.Name))
					{
                        exist = true;
                        if (profile.Removed)
						{
							profilesNode.RemoveChild(profileNode);
						}
						else
						{
							profileNode.Attributes["global"].Value = profile.Global;
							// Name, value and task are escaped and op is wrapped in CDATA, so
							// each may hold characters such as < or &.
							profileNode.InnerXml = "<enabled>" + ((profile.Enabled).ToString()).ToLower() + "</enabled>" +
							"<name>" + SecurityElement.Escape(profile.Name) + "</name>" +
							"<op><![CDATA[" + profile.Op + "]]></op>" +
							"<value>" + SecurityElement.Escape(profile.Value) + "</value>" +
							"<task>" + SecurityElement.Escape(profile.TaskName) + "</task>";
						}
						// Leaves the loop right after the match, since RemoveChild would otherwise
						// alter the list being iterated.
						break;
					}
				}
                if (exist)
                {
                    document.Save(file);
                    break;
                }
			}
            // 已写入了删除标志, 不存在也不算失败
            if (profile.Removed)
            {
                exist = true;
            }
            return exist;
		}

		private static void saveOrUpdate(Profile profile)
		{
            try
            {
                // A new file named after the profile is written only when no existing file held
                // this profile.
                if (!update(profile))
                {
                    // 否则新建xml文件
                    string profileXml = Context.PROJECT_DIR + "/配置-" + profile.Name + ".xml";
                    Files.writeFile(profileXml, "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" +
                            "<setting>" +
                            "<monitors></monitors>" +
                            "<profiles>" +
                            "<profile global=\"" + SecurityElement.Escape(profile.Global) + "\">" +
                            "<enabled>" + ((profile.Enabled).ToString()).ToLower() + "</enabled>" +
                            "<name>" + SecurityElement.Escape(profile.Name) + "</name>" +
                             "<op><![CDATA[" + profile.Op + "]]></op>" +
                             "<value>" + SecurityElement.Escape(profile.Value) + "</value>" +
                            "<task>" + SecurityElement.Escape(profile.TaskName) + "</task>" +
                            "</profile>" +
                            "</profiles>" +
                            "<scenes></scenes>" +
                            "<tasks></tasks>" +
                            "</setting>", false, "UTF-8");
                }
            }
            catch (Exception e)
            {
                Logger.Error(typeof(Profiles), "profile[" + profile.Name + "] saveOrUpdate failed", e);
            }

		}

        private static void fireEnabled()
        {
            List<string> pnames = new List<string>();
            foreach (Profile profile in profiles.Values)
            {
                if (profile.Enabled && !(profile.Removed))
                {
                    pnames.Add(profile.Name);
                }
            }
            // PENABLED holds the enabled profile names joined by newlines, e.g. "a\nb"; it is
            // rebuilt whenever the enabled set may change.
            Globals.setGlobal("PENABLED", String.Join("\n", pnames.ToArray()));
        }

		/// <summary>
		/// Fires every enabled profile bound to this global whose condition Util.fit accepts for
		/// the new value.
		/// </summary>
		public static void fire(string global, string value)
		{
			foreach (Profile profile in profiles.Values)
			{
				if (!(profile.Enabled) || profile.Removed)
					continue;
                if (!(global.Equals(profile.Global)))
                    continue;
				if (Util.fit(value, profile.Op, profile.Value))
				{
                    // Running keeps a profile from starting again while its perform call is still
                    // in progress for the same profile.
                    if (!(profile.Running))
                    {
                        profile.Running = true;
                        profile.perform();
                        profile.Running = false;
                    }
                }
                else
                {
                    // A value that no longer fits resets Running.
                    profile.Running = false;
                }
                // An ALL profile always ends with Running cleared, so it can fire on every change.
                if ("ALL".Equals(profile.Op))
				{
                    profile.Running = false;
                }
            }
        }

	}

}
