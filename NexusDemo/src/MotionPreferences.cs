/*
 * Stores one setting, whether animations are paused, as a one-word text file. Load and Save are
 * called with an explicit path, normally FilePath.
 */
using System.IO;

namespace NexusDemo
{
    public static class MotionPreferences
    {
        public static string FilePath { get { return Path.Combine(Store.DirectoryPath, "ui-motion.txt"); } }
        public static bool Load(string path)
        {
            // A missing file means not paused. Any content other than "enabled", or a read error,
            // means paused.
            try { if (!File.Exists(path)) return false; return File.ReadAllText(path).Trim() != "enabled"; }
            catch { return true; }
        }
        public static void Save(string path, bool paused)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Writing to a temporary file and then replacing or moving it means the setting file
            // is never left half-written.
            var tmp = path + ".tmp"; File.WriteAllText(tmp, paused ? "paused" : "enabled");
            if (File.Exists(path)) File.Replace(tmp, path, null); else File.Move(tmp, path);
        }
    }
}
