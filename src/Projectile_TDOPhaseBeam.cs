/*
 * Combat Extended projectile that, after its normal impact, adds cut injuries to a hit pawn when
 * the shooter carries the fire-control hediff. It estimates the target's sharp armour, asks the
 * shooter's comp for an effective penetration, and stops if that is below the armour. Otherwise it
 * rolls an 80% main wound, scaled by how far penetration sits above armour, and an independent 30%
 * lesser wound. Humanlike targets are wounded in inner torso parts; others are wounded in a random
 * remaining part.
 */
using CombatExtended;
using RimWorld;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace Fenvero.TDO_Ordnance
{
    public class Projectile_TDOPhaseBeam : ProjectileCE
    {
        /// <summary>
        /// Looked up once in the static constructor and shared by all beams.
        /// </summary>
        private static HediffDef fireControlDef;

        static Projectile_TDOPhaseBeam()
        {
            fireControlDef = DefDatabase<HediffDef>.GetNamed("TDO_QuantumFireControl");
        }

        public override void Impact(Thing hitThing)
        {
            // Base impact runs first, so the ordinary hit resolves before any check below can
            // return early.
            base.Impact(hitThing);
            if (hitThing == null)
                return;
            
            Pawn caster = launcher as Pawn;
            if (caster == null)
                return;
            
            Hediff fireControlHediff = caster.health.hediffSet.GetFirstHediffOfDef(fireControlDef);
            if (fireControlHediff == null)
                return;
            
            HediffComp_TDOFireControl fireControlComp = fireControlHediff.TryGetComp<HediffComp_TDOFireControl>();
            if (fireControlComp == null)
                return;

            Pawn target = hitThing as Pawn;
            if (target == null)
                return;

            float targetArmor = 0f;
            BodyPartRecord targetPart = null;

            // Humanlike armour is measured over the torso. For other creatures, one random part is
            // measured and later reused as the main wound site.
            if (target.RaceProps.Humanlike)
            {
                targetArmor = GetTorsoArmorRHA(target);
            }
            else
            {
                List<BodyPartRecord> notMissingParts = target.health.hediffSet.GetNotMissingParts().ToList();
                if (notMissingParts.Count > 0)
                {
                    targetPart = notMissingParts.RandomElement();
                    targetArmor = GetBodyPartArmorRHA(target, targetPart);
                }
            }

            int effectivePenetration = fireControlComp.GetEffectivePenetration(targetArmor);

            if (effectivePenetration < targetArmor)
                return;

            int damageCount = CalculateDamageCount(effectivePenetration, targetArmor, fireControlComp.AutoMode);

            if (damageCount <= 0)
                return;

            if (target.RaceProps.Humanlike)
            {
                // Inner parts grouped under the torso; if none remain, the hit adds nothing.
                List<BodyPartRecord> torsoParts = target.health.hediffSet.GetNotMissingParts().Where(p => 
                    p.depth == BodyPartDepth.Inside && p.groups.Contains(BodyPartGroupDefOf.Torso)).ToList();
                
                if (torsoParts.Count == 0)
                    return;

                // The two rolls are independent, so a hit can give both wounds, one or none. Both
                // wounds may land on the same part.
                if (Rand.Chance(0.8f))
                {
                    BodyPartRecord mainPart = torsoParts.RandomElement();
                    float multiplier = CalculateMultiplier(effectivePenetration, targetArmor);
                    ApplyMainDamageToPart(target, mainPart, multiplier);
                }

                if (Rand.Chance(0.3f))
                {
                    BodyPartRecord extraPart = torsoParts.RandomElement();
                    ApplyExtraDamageToPart(target, extraPart);
                }
            }
            else
            {
                if (targetPart == null)
                    return;

                if (Rand.Chance(0.8f))
                {
                    float multiplier = CalculateMultiplier(effectivePenetration, targetArmor);
                    ApplyMainDamageToPart(target, targetPart, multiplier);
                }

                if (Rand.Chance(0.3f))
                {
                    List<BodyPartRecord> otherParts = target.health.hediffSet.GetNotMissingParts()
                        .Where(p => p != targetPart).ToList();
                    
                    // Falls back to every part when the chosen one is the only part left, so the
                    // extra wound can hit it again.
                    if (otherParts.Count == 0)
                        otherParts = target.health.hediffSet.GetNotMissingParts().ToList();
                    
                    if (otherParts.Count > 0)
                    {
                        BodyPartRecord extraPart = otherParts.RandomElement();
                        ApplyExtraDamageToPart(target, extraPart);
                    }
                }
            }
        }

        private float GetTorsoArmorRHA(Pawn pawn)
        {
            // The pawn's own sharp armour plus the summed sharp rating of each worn item whose
            // body part groups include the torso.
            float fleshArmor = pawn.GetStatValue(CE_StatDefOf.BodyPartSharpArmor);
            
            float clothingArmor = 0f;
            if (pawn.apparel != null)
            {
                foreach (Apparel apparel in pawn.apparel.WornApparel)
                {
                    if (apparel.def.apparel.bodyPartGroups != null && 
                        apparel.def.apparel.bodyPartGroups.Contains(BodyPartGroupDefOf.Torso))
                    {
                        clothingArmor += apparel.GetStatValue(StatDefOf.ArmorRating_Sharp);
                    }
                }
            }
            
            return fleshArmor + clothingArmor;
        }

        private float GetBodyPartArmorRHA(Pawn pawn, BodyPartRecord part)
        {
            return ArmorUtilityCE.PartialStat(pawn, CE_StatDefOf.BodyPartSharpArmor, part);
        }

        /// <summary>
        /// For armour above zero and pen at or above armour, the ratio lies between 1 and 2, and
        /// the result is at least 3. The peak is half the armour, rounded, and at least 1. Auto
        /// gives peak + 3. Manual rises linearly to the peak at ratio 1.5, then falls to zero at
        /// ratio 2. Armour 20 gives a peak of 10: pen 30 yields 13 and pen 40 yields 3.
        /// </summary>
        private int CalculateDamageCount(float pen, float armor, bool autoMode)
        {
            if (pen < armor)
                return 0;

            float ratio = pen / armor;
            if (ratio > 2f)
                ratio = 2f;

            int peakDamage = Mathf.Max(1, Mathf.RoundToInt(armor * 0.5f));

            float peakRatio = 1.5f;

            float damageCount;
            if (autoMode)
            {
                damageCount = peakDamage;
            }
            else
            {
                if (ratio <= peakRatio)
                {
                    damageCount = peakDamage * (ratio - 1.0f) / (peakRatio - 1.0f);
                }
                else
                {
                    damageCount = peakDamage * (2.0f - ratio) / (2.0f - peakRatio);
                }
            }

            return Mathf.RoundToInt(damageCount) + 3;
        }

        /// <summary>
        /// A triangle that peaks near 1.5 times the armour, stepping once per 4 points of margin.
        /// With armour 20: pen 25 gives ceil(1.25) = 2, pen 30 gives ceil((40 - 30) / 4) = 3, and
        /// pen 40 or more gives 1. Pen exactly 20 gives 0, which the main wound raises to 1.
        /// </summary>
        private float CalculateMultiplier(float pen, float armor)
        {
            if (pen < armor)
                return 0f;
            if (pen < 1.5f * armor)
            {
                return Mathf.CeilToInt((pen - armor) / 4f);
            }
            else
            {
                return Mathf.Max(1, Mathf.CeilToInt((2.0f * armor - pen) / 4f));
            }
        }

        private void ApplyMainDamageToPart(Pawn pawn, BodyPartRecord part, float multiplier)
        {
            int partHealth = part.def.hitPoints;
            
            // 30% of the part's max hit points, capped at 40, times the multiplier (never below
            // 1). A 30 HP part with multiplier 3 gets a cut of severity 27.
            int baseInjury = Mathf.Min(Mathf.RoundToInt(partHealth * 0.3f), 40);
            
            int totalInjury = Mathf.RoundToInt(baseInjury * Mathf.Max(1f, multiplier));
            
            if (totalInjury > 0)
            {
                Hediff_Injury injury = (Hediff_Injury)HediffMaker.MakeHediff(HediffDefOf.Cut, pawn, part);
                injury.Severity = totalInjury;
                pawn.health.AddHediff(injury, part);
            }
        }

        private void ApplyExtraDamageToPart(Pawn pawn, BodyPartRecord part)
        {
            int partHealth = part.def.hitPoints;
            
            // 10% of max hit points, capped at 20. A 30 HP part takes 3, while a part of 4 HP or
            // less rounds to 0 and is left unhurt.
            int baseInjury = Mathf.Min(Mathf.RoundToInt(partHealth * 0.1f), 20);
            
            if (baseInjury > 0)
            {
                Hediff_Injury injury = (Hediff_Injury)HediffMaker.MakeHediff(HediffDefOf.Cut, pawn, part);
                injury.Severity = baseInjury;
                pawn.health.AddHediff(injury, part);
            }
        }
    }
}
