/*
 * Holds five string properties and has no behaviour of its own.
 */
namespace DorleVan
{
    public class LuaFile
    {
        public string Dir { get; set; }
        public string LuaExe { get; set; }
        public string LuaFunction { get; set; }
        public string Name { get; set; }
        public string Ver { get; set; }
    }
}
