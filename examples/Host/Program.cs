// Plays the game's part and no more: loads the mod folder, puts pawns on a map, and does what a
// player and the game's clock would do. Every value printed comes from the mod's own code.
using CombatExtended;
using Fenvero.TDO_Ordnance;
using RimWorld;
using Verse;

// Walks up from the build output folder to the first folder holding About/About.xml; trimming the
// trailing slash makes GetDirectoryName step to the parent rather than just drop the slash.
string root = AppContext.BaseDirectory;
while (!File.Exists(Path.Combine(root, "About", "About.xml")))
    root = Path.GetDirectoryName(root.TrimEnd('/'))!;
// Loads the mod's assemblies, defs and English keyed strings, which every DefDatabase lookup and
// Translate call below needs.
ModMetaData mod = LoadedModManager.LoadMod(root);
Console.WriteLine($"Loaded {mod.name} ({mod.packageId}), needs {string.Join(", ", mod.dependencies)}");

BodyPartRecord Part(string name, int hitPoints, BodyPartDepth depth, bool torso) => new BodyPartRecord
{
    def = new BodyPartDef { defName = name, hitPoints = hitPoints }, depth = depth,
    groups = torso ? new List<BodyPartGroupDef> { BodyPartGroupDefOf.Torso } : new List<BodyPartGroupDef>()
};
// Heart, Lung and Torso are in the Torso group and Brain is not; Torso is the only outside part.
var body = new List<BodyPartRecord>
{
    Part("Brain", 10, BodyPartDepth.Inside, false), Part("Heart", 30, BodyPartDepth.Inside, true),
    Part("Lung", 30, BodyPartDepth.Inside, true), Part("Torso", 40, BodyPartDepth.Outside, true)
};
// Set before any spawn, because ticking walks the pawns of Find.CurrentMap.
Find.CurrentMap = new Map();
Faction colony = new Faction();
Pawn Spawn(int x, int z, Faction faction, bool humanlike = true)
{
    var pawn = new Pawn { Faction = faction };
    pawn.RaceProps.Humanlike = humanlike;
    pawn.RaceProps.body = body;
    return GenSpawn.Spawn(pawn, new IntVec3(x, 0, z), Find.CurrentMap);
}
bool Has(Pawn pawn, string def) => pawn.health.hediffSet.GetFirstHediffOfDef(DefDatabase<HediffDef>.GetNamed(def)) != null;
void Tick(int ticks) { for (int i = 0; i < ticks; i++) Find.TickManager.DoSingleTick(); }

// From the shooter at the origin, near is sqrt(36 + 64) = 10 cells away and far is sqrt(64 + 64) ≈
// 11.3.
Pawn shooter = Spawn(0, 0, colony), near = Spawn(6, 8, colony), far = Spawn(8, 8, colony);
ThingWithComps rifle = (ThingWithComps)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("TDO_Gun_PhaseRifle"));
shooter.equipment.Primary = rifle;
Hediff fireControl = HediffMaker.MakeHediff(DefDatabase<HediffDef>.GetNamed("TDO_QuantumFireControl"), shooter);
shooter.health.AddHediff(fireControl);
var comp = fireControl.TryGetComp<HediffComp_TDOFireControl>();
Console.WriteLine($"1. Shooter carries {fireControl.def.label}: penetration {comp.Penetration}, auto {comp.AutoMode}, aim-time hediff {Has(shooter, "TDO_AimTimeDoubler")}");

// Presses the shooter's only command (Single throws if comps offer none or several) and picks an
// option of the one float menu it opens; Chosen closes that menu, so the next call finds exactly
// one again.
void Choose(int option)
{
    var command = (Command_Action)shooter.GetGizmos().Single();
    command.action();
    FloatMenu menu = Find.WindowStack.Windows.OfType<FloatMenu>().Single();
    Console.WriteLine($"2. Command \"{command.defaultLabel}\" opens: {string.Join(" | ", menu.options.Select(o => o.Label))}");
    Console.WriteLine($"   choose \"{menu.options[option].Label}\"");
    menu.options[option].Chosen();
}
void Report(string text) => Console.WriteLine($"{text}; message: {Messages.sent.LastOrDefault()}");

Choose(1);
Report($"4. Auto {comp.AutoMode}, aim-time hediff {Has(shooter, "TDO_AimTimeDoubler")}");
Choose(0);
// One GUI pass with the slider preset to 60 and the confirm button's translated label named, so
// the dialog confirms 60.
Widgets.sliderValue = 60;
Widgets.buttonToPress = "TDO.FireControl.ConfirmButton".Translate();
Find.WindowStack.WindowStackOnGUI();
Console.WriteLine($"3. Slider shows: {string.Join(" | ", Widgets.labels)}; open windows after confirm: {Find.WindowStack.Windows.Count}");
Console.WriteLine($"7. Manual {comp.Penetration}: during the lock {comp.GetEffectivePenetration(20)}");
Tick(300);
Console.WriteLine($"   after 300 ticks {comp.GetEffectivePenetration(20)}");

// The loaded hediff gets its comps from the def in the loading pass, without CompPostMake, and
// belongs to far, so the loaded comp's Pawn is far.
string save = Path.Combine(Path.GetTempPath(), "tdo_fire_control.xml");
Scribe.SaveToFile(save, fireControl.ExposeData);
var loaded = new HediffWithComps { def = fireControl.def, pawn = far };
Scribe.LoadFromFile(save, loaded.ExposeData);
var loadedComp = loaded.TryGetComp<HediffComp_TDOFireControl>();
Console.WriteLine($"8. Saved to {save}: {File.ReadAllText(save).ReplaceLineEndings(" ")}");
Console.WriteLine($"   loaded back: penetration {loadedComp.Penetration}, auto {loadedComp.AutoMode}, effective {loadedComp.GetEffectivePenetration(20)}");

Choose(1);
Report($"4. Auto {comp.AutoMode}, aim-time hediff {Has(shooter, "TDO_AimTimeDoubler")}");
Console.WriteLine($"7. Auto: armour 20 gives {comp.GetEffectivePenetration(20)}, armour 80 gives {comp.GetEffectivePenetration(80)}");
Choose(2);
Report($"5. Aura source on shooter {Has(shooter, "TDO_QFCServer")}");

Tick(3);
Console.WriteLine($"9. After 3 ticks: near ally linked {Has(near, "TDO_QFCAura")}, far ally linked {Has(far, "TDO_QFCAura")}, motes {Find.CurrentMap.motes.Count(m => !m.Destroyed)}");
near.Position = new IntVec3(30, 0, 30);
Tick(5);
Console.WriteLine($"   near ally moved away, 5 ticks later linked {Has(near, "TDO_QFCAura")}");
// Each 60-tick wait lets the mod's next check see the changed primary weapon.
shooter.equipment.Primary = null;
Tick(60);
Console.WriteLine($"6. Rifle dropped, after the next check: aura source {Has(shooter, "TDO_QFCServer")}");
shooter.equipment.Primary = rifle;
Tick(60);
Console.WriteLine($"   rifle back, after the next check: aura source {Has(shooter, "TDO_QFCServer")}");

// The raider's torso parts have 5 armour of its own plus the vest's 15, so 20, and its brain only
// 5; the boar, without a faction, has 10 everywhere.
Pawn raider = Spawn(20, 0, new Faction()), boar = Spawn(21, 0, null, humanlike: false);
raider.stats[CE_StatDefOf.BodyPartSharpArmor] = 5;
var vest = new Apparel { def = new ThingDef { apparel = new ApparelProperties { bodyPartGroups = { BodyPartGroupDefOf.Torso } } } };
vest.stats[StatDefOf.ArmorRating_Sharp] = 15;
raider.apparel.WornApparel.Add(vest);
boar.stats[CE_StatDefOf.BodyPartSharpArmor] = 10;
// A fixed seed makes the six impacts give the same cuts on every run.
Rand.Seed = 7;
foreach (Pawn target in new[] { raider, raider, raider, boar, boar, boar })
{
    var beam = (ProjectileCE)ThingMaker.MakeThing(rifle.def.verbs[0].defaultProjectile);
    beam.launcher = shooter;
    beam.Impact(target);
}
foreach (Pawn target in new[] { raider, boar })
    Console.WriteLine($"10. Beam wounds on the {(target.RaceProps.Humanlike ? "humanlike" : "animal")}: " +
        string.Join(", ", target.health.hediffSet.hediffs.Select(h => $"{h.def.label} {h.Severity} on {h.Part.def.defName}")));
