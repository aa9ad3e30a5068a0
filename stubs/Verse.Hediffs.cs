// Stand-in for the game's hediffs and their comps (namespace Verse); not the real game.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public class HediffCompProperties
    {
        public Type compClass;
    }

    public class HediffComp
    {
        public HediffCompProperties props;
        public HediffWithComps parent;

        public Pawn Pawn => parent.pawn;

        public virtual void CompPostMake()
        {
        }

        public virtual void CompExposeData()
        {
        }

        public virtual void CompPostTick(ref float severityAdjustment)
        {
        }

        public virtual IEnumerable<Gizmo> CompGetGizmos() => Enumerable.Empty<Gizmo>();
    }

    public class Hediff
    {
        public HediffDef def;
        public Pawn pawn;
        public BodyPartRecord Part;
        public float Severity;

        public T TryGetComp<T>() where T : HediffComp => (this as HediffWithComps)?.comps.OfType<T>().FirstOrDefault();

        public virtual void PostTick()
        {
        }

        public virtual void ExposeData()
        {
        }
    }

    public class HediffWithComps : Hediff
    {
        public List<HediffComp> comps = new List<HediffComp>();

        internal void InitializeComps()
        {
            comps = def.comps.Select(p =>
            {
                HediffComp comp = (HediffComp)Activator.CreateInstance(p.compClass);
                comp.props = p;
                comp.parent = this;
                return comp;
            }).ToList();
        }

        public override void PostTick()
        {
            float severityAdjustment = 0f;
            foreach (HediffComp comp in comps)
                comp.CompPostTick(ref severityAdjustment);
            Severity += severityAdjustment;
        }

        /// <summary>As on loading a game: comps come from the def, without CompPostMake.</summary>
        public override void ExposeData()
        {
            if (Scribe.mode == LoadSaveMode.LoadingVars)
                InitializeComps();
            foreach (HediffComp comp in comps)
                comp.CompExposeData();
        }
    }

    public class Hediff_Injury : HediffWithComps
    {
    }

    public class HediffCompProperties_Disappears : HediffCompProperties
    {
        public HediffCompProperties_Disappears()
        {
            compClass = typeof(HediffComp_Disappears);
        }
    }

    public class HediffComp_Disappears : HediffComp
    {
        public int ticksToDisappear;

        /// <summary>
        /// Removes its hediff itself once the count reaches zero, and the count starts at zero
        /// unless set; the game's comp draws it in CompPostMake from ranges in its props and only
        /// reports removal through CompShouldRemove.
        /// </summary>
        public override void CompPostTick(ref float severityAdjustment)
        {
            if (--ticksToDisappear <= 0)
                Pawn.health.RemoveHediff(parent);
        }
    }

    public static class HediffMaker
    {
        public static Hediff MakeHediff(HediffDef def, Pawn pawn, BodyPartRecord partRecord = null)
        {
            Hediff hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
            hediff.def = def;
            hediff.pawn = pawn;
            hediff.Part = partRecord;
            if (hediff is HediffWithComps withComps)
            {
                withComps.InitializeComps();
                foreach (HediffComp comp in withComps.comps)
                    comp.CompPostMake();
            }
            return hediff;
        }
    }
}
