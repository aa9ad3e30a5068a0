// Stand-in for the game's things, pawns, maps, ticks, motes and randomness (namespace Verse);
// not the real game.
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Verse
{
    public class Thing
    {
        public ThingDef def;
        public Map Map;
        public IntVec3 Position;
        public Dictionary<StatDef, float> stats = new Dictionary<StatDef, float>();

        public bool Spawned => Map != null;
        public virtual bool Destroyed => false;
    }

    public class ThingWithComps : Thing
    {
    }

    public class Pawn : ThingWithComps
    {
        public Faction Faction;
        public bool Dead, Drafted, awake = true;
        public RaceProperties RaceProps = new RaceProperties();
        public Pawn_HealthTracker health;
        public Pawn_EquipmentTracker equipment = new Pawn_EquipmentTracker();
        public Pawn_ApparelTracker apparel = new Pawn_ApparelTracker();

        public Pawn()
        {
            health = new Pawn_HealthTracker(this);
        }

        /// <summary>
        /// A settable field here; the game's Awake is worked out from the pawn's current state,
        /// such as sleeping, rather than stored.
        /// </summary>
        public bool Awake() => awake;

        /// <summary>The commands shown when the pawn is selected, gathered from its hediffs' comps.</summary>
        public IEnumerable<Gizmo> GetGizmos()
        {
            // Only hediff comps supply commands here; the game's pawn adds others too, for example
            // from its equipment and drafter.
            return health.hediffSet.hediffs.OfType<HediffWithComps>().SelectMany(h => h.comps).SelectMany(c => c.CompGetGizmos());
        }

        public void Tick()
        {
            foreach (Hediff hediff in health.hediffSet.hediffs.ToList())
                if (health.hediffSet.hediffs.Contains(hediff))
                    hediff.PostTick();
        }
    }

    public class RaceProperties
    {
        public bool Humanlike;
        public List<BodyPartRecord> body = new List<BodyPartRecord>();
    }

    public enum BodyPartDepth { Undefined, Inside, Outside }

    public class BodyPartRecord
    {
        public BodyPartDef def;
        public BodyPartDepth depth;
        public List<BodyPartGroupDef> groups = new List<BodyPartGroupDef>();
    }

    public class Pawn_EquipmentTracker
    {
        public ThingWithComps Primary;
    }

    public class Pawn_ApparelTracker
    {
        public List<Apparel> WornApparel = new List<Apparel>();
    }

    public class Pawn_HealthTracker
    {
        public HediffSet hediffSet;
        public bool InPainShock;

        public Pawn_HealthTracker(Pawn pawn)
        {
            hediffSet = new HediffSet { pawn = pawn };
        }

        public void AddHediff(Hediff hediff, BodyPartRecord part = null)
        {
            // Only appends; the game's tracker can merge the hediff into an existing one of the
            // same def and part, and it runs post-add hooks.
            hediff.pawn = hediffSet.pawn;
            hediff.Part = part ?? hediff.Part;
            hediffSet.hediffs.Add(hediff);
        }

        public void RemoveHediff(Hediff hediff) => hediffSet.hediffs.Remove(hediff);
    }

    public class HediffSet
    {
        public Pawn pawn;
        public List<Hediff> hediffs = new List<Hediff>();

        public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(h => h.def == def);

        public BodyPartRecord GetBrain() => GetNotMissingParts().FirstOrDefault(p => p.def.defName == "Brain");

        /// <summary>A part is lost once its injuries reach its hit points.</summary>
        public IEnumerable<BodyPartRecord> GetNotMissingParts()
        {
            // The game marks lost parts with missing-part hediffs; here a part counts as lost once
            // its injury severities sum to its hit points.
            return pawn.RaceProps.body.Where(p =>
                hediffs.OfType<Hediff_Injury>().Where(h => h.Part == p).Sum(h => h.Severity) < p.def.hitPoints);
        }
    }

    public struct IntVec3
    {
        public int x, y, z;

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float DistanceTo(IntVec3 other) => (float)Math.Sqrt((x - other.x) * (x - other.x) + (z - other.z) * (z - other.z));
    }

    public class Map
    {
        public MapPawns mapPawns = new MapPawns();
        public List<Mote> motes = new List<Mote>();
    }

    public class MapPawns
    {
        public List<Pawn> AllPawnsSpawned = new List<Pawn>();

        public List<Pawn> SpawnedPawnsInFaction(Faction faction) => AllPawnsSpawned.Where(p => p.Faction == faction).ToList();
    }

    public static class GenSpawn
    {
        public static Pawn Spawn(Pawn pawn, IntVec3 position, Map map)
        {
            pawn.Position = position;
            pawn.Map = map;
            map.mapPawns.AllPawnsSpawned.Add(pawn);
            return pawn;
        }
    }

    public static class ThingMaker
    {
        public static Thing MakeThing(ThingDef def)
        {
            Thing thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            return thing;
        }
    }

    public static class Find
    {
        public static TickManager TickManager = new TickManager();
        public static WindowStack WindowStack = new WindowStack();
        public static Map CurrentMap;
    }

    public class TickManager
    {
        public int TicksGame;

        /// <summary>Advances the clock and ticks every pawn spawned on the current map.</summary>
        public void DoSingleTick()
        {
            TicksGame++;
            // Only pawns are ticked here, where the game ticks every ticking thing, motes
            // included.
            foreach (Pawn pawn in Find.CurrentMap.mapPawns.AllPawnsSpawned.ToList())
                pawn.Tick();
        }
    }

    public class Mote : Thing
    {
        public Thing link;
        public int lastMaintainTick;

        public void Maintain() => lastMaintainTick = Find.TickManager.TicksGame;

        /// <summary>Gone once a whole tick passes without Maintain.</summary>
        public override bool Destroyed => Find.TickManager.TicksGame > lastMaintainTick + 1;
    }

    public class MoteAttached : Mote
    {
    }

    public static class MoteMaker
    {
        public static Mote MakeAttachedOverlay(Thing thing, ThingDef moteDef, Vector3 offset)
        {
            Mote mote = (Mote)ThingMaker.MakeThing(moteDef);
            mote.link = thing;
            mote.lastMaintainTick = Find.TickManager.TicksGame;
            thing.Map.motes.Add(mote);
            return mote;
        }
    }

    public static class Rand
    {
        private static Random random = new Random();

        public static int Seed { set => random = new Random(value); }

        public static bool Chance(float chance) => random.NextDouble() < chance;

        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class GenCollection
    {
        public static T RandomElement<T>(this IList<T> list) => list[Rand.Range(0, list.Count)];
    }
}
