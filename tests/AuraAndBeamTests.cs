using CombatExtended;
using Fenvero.TDO_Ordnance;
using RimWorld;
using System.Text.RegularExpressions;
using Verse;
using static World;

public class AuraAndBeamTests
{
    [Fact]
    public void AuraReachesAlliesInRangeAndFadesAfterTheyLeave()
    {
        Pawn caster = Shooter().Pawn;
        Pawn near = Spawn(6, 8, Ours), far = Spawn(8, 8, Ours), stranger = Spawn(1, 1, new Faction());
        Choose(caster, 2);
        Tick(3);
        Assert.Single(near.health.hediffSet.hediffs, h => h.def.defName == "TDO_QFCAura");
        Assert.False(Has(far, "TDO_QFCAura") || Has(stranger, "TDO_QFCAura") || Has(caster, "TDO_QFCAura"));
        // Exactly one mote exists, and it was maintained on this tick or the one before, so it is
        // not destroyed.
        Assert.False(Assert.Single(Find.CurrentMap.motes).Destroyed);

        // After the move to (20, 0, 0) the aura hediff is still there three ticks later and gone
        // two ticks after that.
        near.Position = new IntVec3(20, 0, 0);
        Tick(3);
        Assert.True(Has(near, "TDO_QFCAura"));
        Tick(2);
        Assert.False(Has(near, "TDO_QFCAura"));
    }

    [Fact]
    public void AuraSkipsPawnsWithoutRequiredHediffAndSleepingCaster()
    {
        NewMap();
        // Range 5 with faction ignored: linked, of another faction, sits sqrt(9 + 16) = 5 away, so
        // a pawn exactly at the range is reached, while unlinked, 1 cell away, lacks the required
        // hediff.
        HediffDef source = new HediffDef { hediffClass = typeof(HediffWithComps) };
        source.comps.Add(new HediffCompProperties_GiveHediffsInRangeFiltered
        {
            range = 5, hediff = Named<HediffDef>("TDO_QFCAura"),
            requiredHediff = Named<HediffDef>("TDO_AimTimeDoubler"), onlyPawnsInSameFaction = false
        });
        Pawn caster = Spawn(0, 0, Ours), linked = Spawn(3, 4, new Faction()), unlinked = Spawn(0, 1, Ours);
        linked.health.AddHediff(HediffMaker.MakeHediff(Named<HediffDef>("TDO_AimTimeDoubler"), linked));
        caster.health.AddHediff(HediffMaker.MakeHediff(source, caster));
        // No aura is given on a tick while the caster sleeps.
        caster.awake = false;
        Tick(1);
        Assert.False(Has(linked, "TDO_QFCAura"));
        caster.awake = true;
        Tick(1);
        Assert.True(Has(linked, "TDO_QFCAura"));
        Assert.False(Has(unlinked, "TDO_QFCAura"));
    }

    /// <summary>Fires the rifle's own projectile from the shooter into a fresh target; returns its cuts.</summary>
    static List<Hediff> Fire(HediffComp_TDOFireControl comp, Pawn target)
    {
        ProjectileCE beam = (ProjectileCE)ThingMaker.MakeThing(comp.Pawn.equipment.Primary.def.verbs[0].defaultProjectile);
        beam.launcher = comp.Pawn;
        beam.Impact(target);
        return target.health.hediffSet.hediffs;
    }

    /// <summary>
    /// Every target spawns at (9, 9); humanlike ones have 5 armour of their own plus a 15 vest on
    /// torso parts, 20 in all, and animals have 20 of their own. Reseeding after the ticks fixes
    /// the random draws.
    /// </summary>
    static List<Hediff> Volley(int penetration, bool humanlike)
    {
        HediffComp_TDOFireControl comp = Shooter();
        Choose(comp.Pawn, 1);
        comp.SetPenetrationManual(penetration);
        Tick(300);
        Rand.Seed = 1;
        return Enumerable.Range(0, 40).SelectMany(_ =>
        {
            Pawn target = Spawn(9, 9, humanlike: humanlike);
            target.stats[CE_StatDefOf.BodyPartSharpArmor] = humanlike ? 5 : 20;
            Apparel vest = new Apparel { def = new ThingDef { apparel = new ApparelProperties { bodyPartGroups = { BodyPartGroupDefOf.Torso } } } };
            vest.stats[StatDefOf.ArmorRating_Sharp] = 15;
            if (humanlike)
                target.apparel.WornApparel.Add(vest);
            return Fire(comp, target);
        }).ToList();
    }

    /// <summary>
    /// The expected text is the sorted distinct severities of all cuts from 40 shots, empty when
    /// none land; torso armour is 20 in every row.
    /// </summary>
    [Theory]
    [InlineData(10, "")]
    [InlineData(20, "3 9")]
    [InlineData(30, "3 27")]
    [InlineData(35, "3 18")]
    public void BeamCutsHumanlikeTorsoInsidesSizedByMarginOverArmour(int penetration, string severities)
    {
        List<Hediff> cuts = Volley(penetration, humanlike: true);
        Assert.Equal(severities, string.Join(" ", cuts.Select(c => c.Severity).Distinct().Order()));
        Assert.All(cuts, c => Assert.True(c.Part.depth == BodyPartDepth.Inside && c.Part.groups.Contains(BodyPartGroupDefOf.Torso)));
    }

    [Fact]
    public void BeamCutsOtherTargetsAnywhereSizedByPartHitPoints()
    {
        List<Hediff> cuts = Volley(30, humanlike: false);
        Assert.Contains(cuts, c => c.Part.depth == BodyPartDepth.Outside);
        Assert.Contains(cuts, c => c.Part.def.defName == "Brain");
        // For example, a 30-hit-point part allows 3 × round(9) = 27 or round(3) = 3.
        Assert.All(cuts, c => Assert.Contains(c.Severity,
            new float[] { 3 * Math.Min((int)Math.Round(c.Part.def.hitPoints * 0.3), 40), (int)Math.Round(c.Part.def.hitPoints * 0.1) }));
    }

    [Fact]
    public void ModFolderHoldsEveryDefAndKeyTheCodeNames()
    {
        NewMap();
        Assert.Equal("Fenvero.TDOOrdnance", Mod.packageId);
        Assert.Contains("CETeam.CombatExtended", Mod.dependencies);
        string code = string.Concat(Directory.GetFiles(Path.Combine(Root, "src"), "*.cs").Select(File.ReadAllText));
        List<string> keys = Regex.Matches(code, "\"(TDO\\.FireControl\\.\\w+)\"").Select(m => m.Groups[1].Value).Distinct().ToList();
        Assert.Equal(14, keys.Count);
        Assert.All(keys, key => Assert.Contains(key, Translator.keyed.Keys));
        // Every GetNamed literal in the sources must resolve through Named as a hediff def loaded
        // from the mod folder.
        Assert.All(Regex.Matches(code, "GetNamed\\(\"(\\w+)\"\\)"), m => Named<HediffDef>(m.Groups[1].Value));
        ThingDef rifle = Named<ThingDef>("TDO_Gun_PhaseRifle");
        Assert.Contains("TDO_AdvSensor", rifle.weaponTags);
        Assert.Equal(typeof(Projectile_TDOPhaseBeam), rifle.verbs[0].defaultProjectile.thingClass);
    }
}
