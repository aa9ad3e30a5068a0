/*
 * Fire-control hediff comp that holds a penetration setting, an auto/manual mode and an aura
 * switch, all written to the save. The beam projectile calls GetEffectivePenetration on each hit.
 * Auto mode derives the value from the target's armour; manual mode returns the stored value,
 * except during a short lock after each change. A periodic tick check adds a brain hediff for the
 * aura only while the aura is on and the primary weapon carries the required tag, and removes it
 * otherwise. Mode and aura changes come through a float menu, and the penetration value through
 * the slider dialog.
 */
using RimWorld;
using System;
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace Fenvero.TDO_Ordnance
{
    public class HediffCompProperties_TDOFireControl : HediffCompProperties
    {
        /// <summary>
        /// Bounds for the slider and both setters; maxPenetration also caps the auto value.
        /// </summary>
        public int minPenetration = 0;
        public int maxPenetration = 100;
        public int defaultPenetration = 50;
        /// <summary>
        /// Length in ticks of the lock that starts on each manual change.
        /// </summary>
        public int adjustDurationTicks = 300;
        /// <summary>
        /// Value returned while that lock runs.
        /// </summary>
        public int lockedPenetration = 1;
        public int auraCheckIntervalTicks = 60;
        public string requiredWeaponTag = "TDO_AdvSensor";

        public HediffCompProperties_TDOFireControl()
        {
            this.compClass = typeof(HediffComp_TDOFireControl);
        }
    }

    public class HediffComp_TDOFireControl : HediffComp
    {
        private int penetration = 50;
        private bool autoMode = true;
        /// <summary>
        /// Game tick at which the manual lock ends; -1 means no lock, since game ticks start at
        /// zero.
        /// </summary>
        private int adjustUntilTick = -1;
        private bool auraEnabled = false;
        private int nextAuraCheckTick = 0;
        
        /// <summary>
        /// Copy of Props.maxPenetration, filled in by LoadDefs and read by the auto formula.
        /// </summary>
        private int maxPenetration;
        private HediffDef aimAuraSourceDef;
        private HediffDef aimTimeDoublerDef;
        private HediffDef fireControlDef;

        public HediffCompProperties_TDOFireControl Props => (HediffCompProperties_TDOFireControl)this.props;
        public int Penetration => this.penetration;
        public bool AutoMode => this.autoMode;
        public bool IsAdjusting => Find.TickManager.TicksGame < this.adjustUntilTick;

        /// <summary>
        /// Each def is looked up by name only while its field is still null, so repeated calls stay
        /// cheap. Defs are not saved, so this must run again after loading.
        /// </summary>
        private void LoadDefs()
        {
            if (this.aimAuraSourceDef == null)
                this.aimAuraSourceDef = DefDatabase<HediffDef>.GetNamed("TDO_QFCServer");
            
            if (this.aimTimeDoublerDef == null)
                this.aimTimeDoublerDef = DefDatabase<HediffDef>.GetNamed("TDO_AimTimeDoubler");
            
            if (this.fireControlDef == null)
                this.fireControlDef = DefDatabase<HediffDef>.GetNamed("TDO_QuantumFireControl");
            
            this.maxPenetration = this.Props.maxPenetration;
        }

        public override void CompPostMake()
        {
            base.CompPostMake();
            LoadDefs();
            this.penetration = this.Props.defaultPenetration;
            // A new comp starts in auto mode, so it carries the aim-time hediff from the start.
            UpdateAimTimeHediff();
            this.nextAuraCheckTick = Find.TickManager.TicksGame + Props.auraCheckIntervalTicks;
        }

        public override void CompExposeData()
        {
            base.CompExposeData();
            // When a key is missing, loading falls back to the props default penetration, auto
            // mode, no lock and the aura off.
            Scribe_Values.Look(ref this.penetration, "penetration", this.Props.defaultPenetration);
            Scribe_Values.Look(ref this.autoMode, "autoMode", true);
            Scribe_Values.Look(ref this.adjustUntilTick, "adjustUntilTick", -1);
            Scribe_Values.Look(ref this.auraEnabled, "auraEnabled", false);
            Scribe_Values.Look(ref this.nextAuraCheckTick, "nextAuraCheckTick", 0);
            
            // Def references and the max copy are rebuilt here because they are not written to the
            // save.
            if (Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                LoadDefs();
            }
        }

        public override void CompPostTick(ref float severityAdjustment)
        {
            base.CompPostTick(ref severityAdjustment);

            if (!this.Pawn.Spawned || this.Pawn.Dead)
                return;

            // The aura check runs once every auraCheckIntervalTicks (60 by default) rather than
            // every tick. A weapon swap can therefore take up to that long to add or remove the
            // aura hediff.
            if (Find.TickManager.TicksGame >= this.nextAuraCheckTick)
            {
                this.nextAuraCheckTick = Find.TickManager.TicksGame + Props.auraCheckIntervalTicks;
                UpdateAuraBasedOnWeapon();
            }
        }

        private void UpdateAuraBasedOnWeapon()
        {
            bool hasSensor = CheckWeaponHasSensorTag();
            
            // Either condition failing removes the hediff, so switching weapons or turning the
            // aura off both clear it.
            if (this.auraEnabled && hasSensor)
            {
                AddAuraHediff();
            }
            else
            {
                RemoveAuraHediff();
            }
        }

        private bool CheckWeaponHasSensorTag()
        {
            ThingWithComps primary = this.Pawn.equipment?.Primary;
            if (primary == null)
                return false;

            // Exact, case-sensitive string match through List.Contains.
            return primary.def.weaponTags != null && primary.def.weaponTags.Contains(Props.requiredWeaponTag);
        }

        private void AddAuraHediff()
        {
            LoadDefs();
            
            // Returns early when one is already present, so repeated checks never stack copies; a
            // pawn without a brain gets no aura.
            if (this.Pawn.health.hediffSet.GetFirstHediffOfDef(this.aimAuraSourceDef) != null)
                return;

            BodyPartRecord brain = this.Pawn.health.hediffSet.GetBrain();
            if (brain == null)
                return;

            Hediff auraHediff = HediffMaker.MakeHediff(this.aimAuraSourceDef, this.Pawn, brain);
            this.Pawn.health.AddHediff(auraHediff, brain);
        }

        private void RemoveAuraHediff()
        {
            Hediff auraHediff = this.Pawn.health.hediffSet.GetFirstHediffOfDef(this.aimAuraSourceDef);
            if (auraHediff != null)
            {
                this.Pawn.health.RemoveHediff(auraHediff);
            }
        }

        public int GetEffectivePenetration(float targetArmor)
        {
            // The manual lock takes priority. Right after a manual change the weapon uses
            // lockedPenetration (1 by default) until adjustUntilTick passes. Auto mode never
            // locks, because the toggle clears the tick and the manual setter does nothing in
            // auto.
            if (!this.autoMode && IsAdjusting)
                return Props.lockedPenetration;

            if (this.autoMode)
            {
                // Auto targets 1.5 times the armour, capped. Armour 20 gives 30; armour 80 gives
                // min(100, 120) = 100 with the default cap. The stored penetration is not read in
                // this mode.
                return Mathf.Min(maxPenetration, Mathf.RoundToInt(targetArmor * 1.5f));
            }

            return this.penetration;
        }

        /// <summary>
        /// Keeps the aim-time hediff in step with the mode: present in auto, absent in manual.
        /// </summary>
        private void UpdateAimTimeHediff()
        {
            LoadDefs();
            if (this.autoMode)
                AddAimTimeHediff();
            else
                RemoveAimTimeHediff();
        }

        private void AddAimTimeHediff()
        {
            LoadDefs();
            if (this.Pawn.health.hediffSet.GetFirstHediffOfDef(this.aimTimeDoublerDef) != null)
                return;
            
            BodyPartRecord brain = this.Pawn.health.hediffSet.GetBrain();
            if (brain == null)
                return;
                
            Hediff hediff = HediffMaker.MakeHediff(this.aimTimeDoublerDef, this.Pawn, brain);
            this.Pawn.health.AddHediff(hediff, brain);
        }

        private void RemoveAimTimeHediff()
        {
            Hediff hediff = this.Pawn.health.hediffSet.GetFirstHediffOfDef(this.aimTimeDoublerDef);
            if (hediff != null)
                this.Pawn.health.RemoveHediff(hediff);
        }

        /// <summary>
        /// Ignored in auto mode. Otherwise it clamps to the props range (150 becomes 100 by
        /// default) and starts the lock window.
        /// </summary>
        public void SetPenetrationManual(int newValue)
        {
            if (!this.autoMode)
            {
                this.penetration = Mathf.Clamp(newValue, Props.minPenetration, Props.maxPenetration);
                this.adjustUntilTick = Find.TickManager.TicksGame + Props.adjustDurationTicks;
            }
        }

        /// <summary>
        /// Stores the clamped value only while in auto mode, and GetEffectivePenetration does not
        /// read it in that mode.
        /// </summary>
        public void SetPenetrationAuto(int newValue)
        {
            if (this.autoMode)
            {
                this.penetration = Mathf.Clamp(newValue, Props.minPenetration, Props.maxPenetration);
            }
        }

        /// <summary>
        /// The command shown on the selected pawn, the only way a player reaches the menu.
        /// </summary>
        public override IEnumerable<Gizmo> CompGetGizmos()
        {
            yield return new Command_Action
            {
                defaultLabel = this.parent.def.label,
                action = OpenFireControlMenu
            };
        }

        private void OpenFireControlMenu()
        {
            List<FloatMenuOption> list = new List<FloatMenuOption>();

            string penetrationLabel = "TDO.FireControl.SetPenetration".Translate(this.penetration);
            list.Add(new FloatMenuOption(penetrationLabel, delegate
            {
                Find.WindowStack.Add(new Dialog_TDOPenetrationSlider(this));
            }));

            string modeLabel = "TDO.FireControl.ToggleAutoMode".Translate(this.autoMode ? "TDO.FireControl.Auto".Translate() : "TDO.FireControl.Manual".Translate());
            list.Add(new FloatMenuOption(modeLabel, delegate
            {
                // Clearing adjustUntilTick ends any running lock. The aim-time hediff is updated
                // at once rather than on a later tick.
                this.autoMode = !this.autoMode;
                this.adjustUntilTick = -1;
                UpdateAimTimeHediff();
                
                string modeText = this.autoMode ? "TDO.FireControl.AutoModeEnabled".Translate() : "TDO.FireControl.ManualModeEnabled".Translate();
                Messages.Message(modeText, this.Pawn, MessageTypeDefOf.NeutralEvent);
            }));

            string auraLabel = "TDO.FireControl.ToggleAura".Translate(this.auraEnabled ? "TDO.FireControl.Enabled".Translate() : "TDO.FireControl.Disabled".Translate());
            list.Add(new FloatMenuOption(auraLabel, delegate
            {
                this.auraEnabled = !this.auraEnabled;
                // Applies the new aura state immediately instead of waiting for the next periodic
                // check.
                UpdateAuraBasedOnWeapon();
                
                string auraText = this.auraEnabled ? "TDO.FireControl.AuraEnabled".Translate() : "TDO.FireControl.AuraDisabled".Translate();
                Messages.Message(auraText, this.Pawn, MessageTypeDefOf.NeutralEvent);
            }));

            Find.WindowStack.Add(new FloatMenu(list));
        }
    }
}
