/*
 * Discovers plugins in a PowerBoolPlugins folder beside the executable. Each subfolder may hold
 * XML manifests that give a version, a name and two Lua file names. The text of those two files is
 * read and stored in a LuaFile with a trailing newline. SearchLua rebuilds LuaFileBase from
 * scratch on each call and returns it.
 */
using System.Collections.Generic;
using System;
using System.Xml.Linq;
using System.IO;
using System.Windows.Forms;
namespace DorleVan
{
  public class Plugins
    {
        public List<LuaFile> LuaFileBase = new List<LuaFile>();
       public List<LuaFile> SearchLua()
        {
            LuaFileBase = new List<LuaFile>();
            string NP = Application.StartupPath + @"\PowerBoolPlugins\";
                // Creating the folder first keeps GetDirectories from throwing on the first run.
                Directory.CreateDirectory(NP);
            // The search is one level deep, so XML files placed directly in PowerBoolPlugins are
            // not read.
            foreach (string directory in Directory.GetDirectories(NP))
            {
                foreach (string file in Directory.GetFiles(directory, "*.xml"))
                {
                    // A manifest that lacks an element, or names a Lua file that cannot be read,
                    // is reported and skipped, and the remaining manifests still load.
                    try
                    {
                        XDocument load = XDocument.Load(file);
                        LuaFile LuaMy = new LuaFile() {
                            Ver = load.Element("Plugin").Element("Version").Value,
                            Name = load.Element("Plugin").Element("Name").Value,
                            LuaFunction = File.ReadAllText(directory+"\\"+load.Element("Plugin").Element("LuaFunction").Value)+"\n",
                            LuaExe = File.ReadAllText(directory + "\\" + load.Element("Plugin").Element("LuaExe").Value) + "\n",
                            Dir = directory
                        };
                        LuaFileBase.Add(LuaMy);
                    }
                   catch(Exception e) { Snifer.ErrWindow(e.ToString(), "Search Plugins", true); }
                }
            }
            return LuaFileBase;
        }
    }
        
}
