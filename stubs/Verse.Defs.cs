// Stand-in for the game's defs and def database (namespace Verse); not the real game.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;
    }

    public class HediffDef : Def
    {
        public Type hediffClass = typeof(Hediff);
        public List<HediffCompProperties> comps = new List<HediffCompProperties>();
    }

    public class ThingDef : Def
    {
        public Type thingClass = typeof(Thing);
        public List<string> weaponTags;
        public ApparelProperties apparel;
        public List<VerbProperties> verbs;
    }

    public class VerbProperties
    {
        public ThingDef defaultProjectile;
    }

    public class ApparelProperties
    {
        public List<BodyPartGroupDef> bodyPartGroups = new List<BodyPartGroupDef>();
    }

    public class BodyPartDef : Def
    {
        public int hitPoints;
    }

    public class BodyPartGroupDef : Def
    {
    }

    public class MessageTypeDef : Def
    {
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly List<T> defs = new List<T>();

        public static void Add(T def) => defs.Add(def);

        public static T GetNamed(string defName)
        {
            // A missing defName throws here; the game's GetNamed instead logs an error and returns
            // null.
            return defs.FirstOrDefault(d => d.defName == defName)
                ?? throw new KeyNotFoundException($"No {typeof(T).Name} named {defName}");
        }
    }
}
