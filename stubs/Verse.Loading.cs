// Stand-in for the game's part of loading a mod folder (namespace Verse); not the real game. It
// loads the mod's assemblies, reads About, every def under Defs/ and the English Keyed strings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Verse
{
    public class ModMetaData
    {
        public string name, packageId;
        public List<string> dependencies;
    }

    public static class LoadedModManager
    {
        private static readonly List<Action> crossRefs = new List<Action>();

        public static ModMetaData LoadMod(string rootDir)
        {
            foreach (string dll in Directory.GetFiles(Path.Combine(rootDir, "Assemblies"), "*.dll"))
                Assembly.Load(AssemblyName.GetAssemblyName(dll));

            XElement about = XElement.Load(Path.Combine(rootDir, "About", "About.xml"));
            foreach (string file in Directory.GetFiles(Path.Combine(rootDir, "Defs"), "*.xml", SearchOption.AllDirectories))
                foreach (XElement element in XElement.Load(file).Elements())
                {
                    // Every element becomes a def: Abstract and ParentName attributes are not
                    // read, unlike the game, which skips abstract defs and lets children inherit
                    // fields from parents.
                    Type type = TypeNamed(element.Name.LocalName);
                    Def def = (Def)Activator.CreateInstance(type);
                    Fill(def, element);
                    typeof(DefDatabase<>).MakeGenericType(type).GetMethod("Add").Invoke(null, new object[] { def });
                }
            // Def references resolve by defName once every def is in the database.
            crossRefs.ForEach(resolve => resolve());
            crossRefs.Clear();

            foreach (string file in Directory.GetFiles(Path.Combine(rootDir, "Languages", "English", "Keyed"), "*.xml"))
                foreach (XElement element in XElement.Load(file).Elements())
                    Translator.keyed[element.Name.LocalName] = element.Value;

            return new ModMetaData
            {
                name = (string)about.Element("name"),
                packageId = (string)about.Element("packageId"),
                dependencies = about.Element("modDependencies")?.Elements("li").Select(li => (string)li.Element("packageId")).ToList()
            };
        }

        /// <summary>Sets each field named by a child element; fields the stand-in lacks are skipped.</summary>
        private static void Fill(object obj, XElement element)
        {
            foreach (XElement child in element.Elements())
            {
                FieldInfo field = obj.GetType().GetField(child.Name.LocalName);
                // Unknown fields are skipped silently, where the game logs an XML error for them.
                if (field != null)
                    Read(field.FieldType, child, value => field.SetValue(obj, value));
            }
        }

        private static void Read(Type type, XElement element, Action<object> set)
        {
            string className = (string)element.Attribute("Class");
            if (typeof(Def).IsAssignableFrom(type))
            {
                // An unknown defName throws when the reference resolves; the game's resolver logs
                // an error instead.
                crossRefs.Add(() => set(typeof(DefDatabase<>).MakeGenericType(type).GetMethod("GetNamed").Invoke(null, new object[] { element.Value })));
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                set(list);
                foreach (XElement li in element.Elements("li"))
                    Read(type.GetGenericArguments()[0], li, value => list.Add(value));
            }
            else if (className != null || element.HasElements)
            {
                object obj = Activator.CreateInstance(className != null ? TypeNamed(className) : type);
                Fill(obj, element);
                set(obj);
            }
            else
            {
                set(type == typeof(Type) ? TypeNamed(element.Value) : Convert.ChangeType(element.Value, type, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>A full type name, or a short one in the game's namespaces.</summary>
        private static Type TypeNamed(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => new[] { name, "Verse." + name, "RimWorld." + name }.Select(a.GetType))
                .First(t => t != null);
        }
    }
}
