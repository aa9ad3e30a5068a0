// Stand-in for the parts of the game's RimWorld namespace that the mod calls; not the real game.
using Verse;

namespace RimWorld
{
    public class StatDef : Def
    {
    }

    public class Faction
    {
    }

    public class Apparel : ThingWithComps
    {
    }

    public static class StatExtension
    {
        public static float GetStatValue(this Thing thing, StatDef stat, bool applyPostProcess = true, int cacheStaleAfterTicks = -1)
        {
            return thing.stats.TryGetValue(stat, out float value) ? value : 0f;
        }
    }

    // The game fills these from its core defs; the stand-in makes them here.
    public static class StatDefOf
    {
        public static StatDef ArmorRating_Sharp = new StatDef { defName = "ArmorRating_Sharp" };
    }

    public static class BodyPartGroupDefOf
    {
        public static BodyPartGroupDef Torso = new BodyPartGroupDef { defName = "Torso" };
    }

    public static class HediffDefOf
    {
        public static HediffDef Cut = new HediffDef { defName = "Cut", label = "cut", hediffClass = typeof(Hediff_Injury) };
    }

    public static class MessageTypeDefOf
    {
        public static MessageTypeDef NeutralEvent = new MessageTypeDef { defName = "NeutralEvent" };
    }
}
