/*
 * Hediff comp that, each tick while its pawn is awake, spawned and not in pain shock, keeps a
 * chosen hediff alive on other pawns within a radius. Candidates come from the pawn's faction.
 * When that filter is off or the pawn has no faction, they come from every spawned pawn on the map
 * instead, optionally narrowed to those already carrying a required hediff. An existing hediff is
 * refreshed rather than stacked, so it fades shortly after a pawn leaves range.
 */
using RimWorld;
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace Fenvero.TDO_Ordnance
{
    public class HediffCompProperties_GiveHediffsInRangeFiltered : HediffCompProperties
    {
        public float range;
        public HediffDef requiredHediff;
        public HediffDef hediff;
        public ThingDef mote;
        public bool hideMoteWhenNotDrafted;
        public float initialSeverity = 1f;
        public bool onlyPawnsInSameFaction = true;

        public HediffCompProperties_GiveHediffsInRangeFiltered()
        {
            this.compClass = typeof(HediffComp_GiveHediffsInRangeFiltered);
        }
    }

    public class HediffComp_GiveHediffsInRangeFiltered : HediffComp
    {
        /// <summary>
        /// Cached overlay mote. It is recreated when missing or destroyed, and Maintain keeps it
        /// alive on each tick it should show.
        /// </summary>
        private Mote mote;

        public HediffCompProperties_GiveHediffsInRangeFiltered Props => (HediffCompProperties_GiveHediffsInRangeFiltered)this.props;

        public override void CompPostTick(ref float severityAdjustment)
        {
            base.CompPostTick(ref severityAdjustment);

            Pawn casterPawn = this.parent.pawn;

            if (!casterPawn.Awake() || casterPawn.health == null || casterPawn.health.InPainShock)
                return;

            if (!casterPawn.Spawned)
                return;

            if (!this.Props.hideMoteWhenNotDrafted || casterPawn.Drafted)
            {
                if (this.Props.mote != null && (this.mote == null || this.mote.Destroyed))
                {
                    this.mote = MoteMaker.MakeAttachedOverlay(casterPawn, this.Props.mote, Vector3.zero);
                }
                if (this.mote != null)
                    this.mote.Maintain();
            }

            IEnumerable<Pawn> targetPawns;

            if (this.Props.onlyPawnsInSameFaction && casterPawn.Faction != null)
            {
                targetPawns = casterPawn.Map.mapPawns.SpawnedPawnsInFaction(casterPawn.Faction);
            }
            else
            {
                targetPawns = casterPawn.Map.mapPawns.AllPawnsSpawned;
            }

            foreach (Pawn targetPawn in targetPawns)
            {
                if (targetPawn == casterPawn)
                    continue;

                if (targetPawn.Dead || targetPawn.health == null)
                    continue;

                // Straight-line cell distance. With range 5, a pawn 3 cells east and 4 south
                // (distance 5) is reached, but one 4 east and 4 south (about 5.66) is not.
                if (targetPawn.Position.DistanceTo(casterPawn.Position) > this.Props.range)
                    continue;

                if (this.Props.requiredHediff != null)
                {
                    if (targetPawn.health.hediffSet.GetFirstHediffOfDef(this.Props.requiredHediff) == null)
                        continue;
                }

                Hediff targetHediff = targetPawn.health.hediffSet.GetFirstHediffOfDef(this.Props.hediff);
                // Only a newly made hediff gets initialSeverity; one already present keeps
                // whatever severity it has.
                if (targetHediff == null)
                {
                    targetHediff = HediffMaker.MakeHediff(this.Props.hediff, targetPawn);
                    targetHediff.Severity = this.Props.initialSeverity;
                    targetPawn.health.AddHediff(targetHediff);
                }

                HediffComp_Disappears disappearsComp = targetHediff.TryGetComp<HediffComp_Disappears>();
                // Reset to 5 on every tick the pawn stays in range, so the hediff lapses about
                // five ticks after its last refresh. A hediff without this comp is not removed by
                // this code.
                if (disappearsComp != null)
                    disappearsComp.ticksToDisappear = 5;
            }
        }
    }
}
