// Stand-in for the parts of Combat Extended that the mod calls; not the real mod.
using RimWorld;
using System.Linq;
using Verse;

namespace CombatExtended
{
    public class ProjectileCE : ThingWithComps
    {
        public Thing launcher;

        /// <summary>The stand-in resolves no ordinary damage of its own.</summary>
        public virtual void Impact(Thing hitThing)
        {
        }
    }

    public class VerbPropertiesCE : VerbProperties
    {
    }

    public static class CE_StatDefOf
    {
        public static StatDef BodyPartSharpArmor = new StatDef { defName = "BodyPartSharpArmor" };
    }

    public static class ArmorUtilityCE
    {
        /// <summary>The pawn's own value plus the sharp rating of worn apparel covering the part.</summary>
        public static float PartialStat(Pawn pawn, StatDef stat, BodyPartRecord part)
        {
            float apparel = pawn.apparel?.WornApparel
                .Where(a => a.def.apparel.bodyPartGroups.Any(part.groups.Contains))
                .Sum(a => a.GetStatValue(StatDefOf.ArmorRating_Sharp)) ?? 0f;
            return pawn.GetStatValue(stat) + apparel;
        }
    }
}
