/*
 * Sets up the shared game state for the tests: the mod folder is found by walking up from the test
 * binaries and is loaded once, and there is a fixed faction of ours and a four-part body. NewMap
 * gives each test a fresh map and clears the recorded windows, messages and widget fakes. Shooter
 * builds the standard test pawn, PressCommand and Choose drive its fire-control menu, and Tick
 * advances game time. All of this is static, so the tests run one at a time.
 */
using Fenvero.TDO_Ordnance;
using RimWorld;
using Verse;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the game's part for the tests: the mod folder loaded once, a fresh map each test.</summary>
static class World
{
    /// <summary>
    /// Static field initializers run in text order, so Root is set before Mod uses it.
    /// </summary>
    public static readonly string Root = FindRoot(AppContext.BaseDirectory);
    public static readonly ModMetaData Mod = LoadedModManager.LoadMod(Root);
    public static readonly Faction Ours = new Faction();
    /// <summary>
    /// Brain is its own field because the aim-time hediff is expected on it, and it is declared
    /// above Body so it is set before the list reads it.
    /// </summary>
    static readonly BodyPartRecord Brain = Part("Brain", 10, BodyPartDepth.Inside);
    public static readonly List<BodyPartRecord> Body = new()
    {
        Brain, Part("Heart", 30, BodyPartDepth.Inside, true), Part("Lung", 30, BodyPartDepth.Inside, true),
        Part("Torso", 40, BodyPartDepth.Outside, true)
    };

    /// <summary>Explicit, so that the mod is loaded before any helper runs, not at first field read.</summary>
    static World()
    {
    }

    /// <summary>
    /// Trimming a trailing '/' makes GetDirectoryName move up one folder each call instead of only
    /// dropping the slash.
    /// </summary>
    static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "About", "About.xml")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));

    /// <summary>
    /// Only parts flagged as torso get the Torso group, and the others get an empty list.
    /// </summary>
    static BodyPartRecord Part(string name, int hitPoints, BodyPartDepth depth, bool torso = false) => new()
    {
        def = new BodyPartDef { defName = name, hitPoints = hitPoints },
        depth = depth,
        groups = torso ? new() { BodyPartGroupDefOf.Torso } : new()
    };

    public static T Named<T>(string defName) where T : Def => DefDatabase<T>.GetNamed(defName);

    /// <summary>
    /// Clears every piece of static fake state so that no test sees another's windows, messages or
    /// widget input.
    /// </summary>
    public static void NewMap()
    {
        Find.CurrentMap = new Map();
        Find.WindowStack.Windows.Clear();
        Messages.sent.Clear();
        Widgets.labels.Clear();
        Widgets.sliderValue = null;
        Widgets.buttonToPress = null;
    }

    public static Pawn Spawn(int x, int z, Faction faction = null, bool humanlike = true)
    {
        Pawn pawn = new Pawn { Faction = faction };
        pawn.RaceProps.Humanlike = humanlike;
        // Every pawn shares the same Body list.
        pawn.RaceProps.body = Body;
        return GenSpawn.Spawn(pawn, new IntVec3(x, 0, z), Find.CurrentMap);
    }

    public static ThingWithComps Rifle() => (ThingWithComps)ThingMaker.MakeThing(Named<ThingDef>("TDO_Gun_PhaseRifle"));

    /// <summary>A pawn of ours with fire control, holding the sensor rifle when asked.</summary>
    public static HediffComp_TDOFireControl Shooter(bool rifle = true)
    {
        NewMap();
        Pawn pawn = Spawn(0, 0, Ours);
        if (rifle)
            pawn.equipment.Primary = Rifle();
        Hediff hediff = HediffMaker.MakeHediff(Named<HediffDef>("TDO_QuantumFireControl"), pawn);
        pawn.health.AddHediff(hediff);
        return hediff.TryGetComp<HediffComp_TDOFireControl>();
    }

    /// <summary>Presses the pawn's fire-control command and returns the menu it opens.</summary>
    public static FloatMenu PressCommand(Pawn pawn)
    {
        ((Command_Action)pawn.GetGizmos().Single()).action();
        // Single throws if no menu or more than one menu is open.
        return Find.WindowStack.Windows.OfType<FloatMenu>().Single();
    }

    /// <summary>
    /// The option index follows the label order shown in the menu.
    /// </summary>
    public static void Choose(Pawn pawn, int option) => PressCommand(pawn).options[option].Chosen();

    /// <summary>
    /// Each loop pass advances the game by one tick.
    /// </summary>
    public static void Tick(int ticks)
    {
        for (int i = 0; i < ticks; i++)
            Find.TickManager.DoSingleTick();
    }

    public static bool Has(Pawn pawn, string hediff) => pawn.health.hediffSet.GetFirstHediffOfDef(Named<HediffDef>(hediff)) != null;
}
