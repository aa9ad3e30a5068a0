// Stand-in for the game's save system (namespace Verse); not the real game. Values go to and come
// from one XML file.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Linq;

namespace Verse
{
    public enum LoadSaveMode { Inactive, Saving, LoadingVars, PostLoadInit }

    public static class Scribe
    {
        public static LoadSaveMode mode;
        internal static XElement node;

        public static void SaveToFile(string path, Action exposeData)
        {
            node = new XElement("savegame");
            Run(LoadSaveMode.Saving, exposeData);
            node.Save(path);
        }

        /// <summary>Reads the values, then runs the post-load pass, as loading a game does.</summary>
        public static void LoadFromFile(string path, Action exposeData)
        {
            node = XElement.Load(path);
            Run(LoadSaveMode.LoadingVars, exposeData);
            Run(LoadSaveMode.PostLoadInit, exposeData);
        }

        private static void Run(LoadSaveMode pass, Action exposeData)
        {
            mode = pass;
            try { exposeData(); }
            finally { mode = LoadSaveMode.Inactive; }
        }
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
                Scribe.node.Add(new XElement(label, value));
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement element = Scribe.node.Element(label);
                value = element == null ? defaultValue
                    : (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, element.Value);
            }
        }
    }
}
