/*
 * Tests the fire-control hediff comp mostly through the player's path: each test builds a pawn
 * with World.Shooter, presses the pawn's only gizmo and picks menu entries by index (0 opens the
 * penetration slider, 1 switches auto/manual, 2 switches the aura). Results are read from the
 * comp's public members, the pawn's hediffs, the last sent message and the recorded widget labels.
 * Time-based behaviour is driven with World.Tick, and persistence goes through Scribe and a
 * temporary file.
 */
using Fenvero.TDO_Ordnance;
using Verse;
using static World;

public class FireControlTests
{
    [Fact]
    public void HediffFromItsDefCarriesAWorkingFireControl()
    {
        // The default shooter is in auto mode, where an input of 80 gives the props maximum of
        // 100, and the aim-time hediff is already present.
        HediffComp_TDOFireControl comp = Shooter();
        Assert.Equal(100, comp.Props.maxPenetration);
        Assert.Equal(100, comp.GetEffectivePenetration(80f));
        Assert.True(Has(comp.Pawn, "TDO_AimTimeDoubler"));
    }

    [Fact]
    public void CommandOpensMenuOfThreeOptions()
    {
        HediffComp_TDOFireControl comp = Shooter();
        FloatMenu menu = PressCommand(comp.Pawn);
        // Labels carry the defaults (penetration 50, auto, aura off), and their order fixes the
        // indexes that Choose uses elsewhere.
        Assert.Equal(new[] { "Set penetration (now 50)", "Switch auto/manual (now auto)", "Switch aura (now off)" },
            menu.options.Select(o => o.Label));
    }

    [Fact]
    public void SliderConfirmCallsSetterOfCurrentModeAndCloses()
    {
        HediffComp_TDOFireControl comp = Shooter();
        // Auto is the default, so option 1 switches to manual before option 0 opens the slider
        // window.
        Choose(comp.Pawn, 1);
        Choose(comp.Pawn, 0);
        Widgets.sliderValue = 60f;
        // The widget fakes report 60 from the slider and Confirm as pressed on the next GUI pass,
        // which WindowStackOnGUI runs once.
        Widgets.buttonToPress = "Confirm";
        Find.WindowStack.WindowStackOnGUI();

        Assert.Contains("Penetration, 0 to 100", Widgets.labels);
        Assert.Contains("Penetration 60, max damage about 40.2", Widgets.labels);
        Assert.Empty(Find.WindowStack.Windows);
        Assert.Equal(60, comp.Penetration);
        // Confirming ran the manual setter, and setting a value starts the adjusting lock.
        Assert.True(comp.IsAdjusting);
    }

    [Fact]
    public void ModeToggleEndsLockAndKeepsAimTimeHediffInStep()
    {
        HediffComp_TDOFireControl comp = Shooter();
        Choose(comp.Pawn, 1);
        // Setting 70 in manual mode starts the lock, so switching back can be checked to end it.
        comp.SetPenetrationManual(70);
        Choose(comp.Pawn, 1);
        Assert.True(comp.AutoMode);
        Assert.False(comp.IsAdjusting);
        // Returning to auto mode adds the aim-time hediff on the brain.
        Hediff aim = comp.Pawn.health.hediffSet.GetFirstHediffOfDef(Named<HediffDef>("TDO_AimTimeDoubler"));
        Assert.Equal("Brain", aim.Part.def.defName);
        Assert.Equal("Fire control: auto mode.", Messages.sent.Last());

        Choose(comp.Pawn, 1);
        Assert.False(Has(comp.Pawn, "TDO_AimTimeDoubler"));
        Assert.Equal("Fire control: manual mode.", Messages.sent.Last());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AuraToggleAppliesAtOnceOnlyWithSensorWeapon(bool rifle)
    {
        // The aura hediff should appear only when the pawn holds the sensor rifle, but the message
        // is sent either way.
        HediffComp_TDOFireControl comp = Shooter(rifle);
        Choose(comp.Pawn, 2);
        Assert.Equal(rifle, Has(comp.Pawn, "TDO_QFCServer"));
        Assert.Equal("Fire-control aura on.", Messages.sent.Last());

        Choose(comp.Pawn, 2);
        Assert.False(Has(comp.Pawn, "TDO_QFCServer"));
        Assert.Equal("Fire-control aura off.", Messages.sent.Last());
    }

    [Fact]
    public void PeriodicCheckFollowsWeaponWithoutStacking()
    {
        HediffComp_TDOFireControl comp = Shooter(rifle: false);
        Pawn pawn = comp.Pawn;
        Choose(pawn, 2);
        pawn.equipment.Primary = Rifle();
        // Equipping the rifle after the aura is on adds nothing at once; the pawn must wait for
        // the periodic check.
        Tick(59);
        Assert.False(Has(pawn, "TDO_QFCServer"));
        Tick(121);
        // After 180 ticks in total the hediff exists exactly once, so later checks do not stack
        // it.
        Assert.Single(pawn.health.hediffSet.hediffs, h => h.def.defName == "TDO_QFCServer");

        pawn.equipment.Primary = null;
        pawn.Dead = true;
        // While the pawn is dead, losing the weapon does not remove the aura hediff.
        Tick(60);
        Assert.True(Has(pawn, "TDO_QFCServer"));
        pawn.Dead = false;
        Tick(60);
        Assert.False(Has(pawn, "TDO_QFCServer"));
    }

    [Fact]
    public void EffectivePenetrationFollowsLockThenModeAndSettersCheckMode()
    {
        HediffComp_TDOFireControl comp = Shooter();
        // The manual setter is ignored in auto mode, and the auto answer depends on the input: 20
        // gives 30.
        comp.SetPenetrationManual(70);
        Assert.Equal(50, comp.Penetration);
        Assert.Equal(30, comp.GetEffectivePenetration(20f));

        Choose(comp.Pawn, 1);
        comp.SetPenetrationAuto(70);
        Assert.Equal(50, comp.Penetration);
        // The first accepted manual set starts the lock, and while it lasts the effective value is
        // 1.
        comp.SetPenetrationManual(150);
        Assert.Equal(1, comp.GetEffectivePenetration(20f));
        Tick(300);
        // After 300 ticks the lock has ended and the value 150, clamped to 100, applies.
        Assert.Equal(100, comp.GetEffectivePenetration(20f));
        comp.SetPenetrationManual(-5);
        Assert.Equal(0, comp.Penetration);
    }

    [Fact]
    public void SaveAndLoadKeepValuesFallBackToDefaultsAndReloadDefs()
    {
        HediffComp_TDOFireControl comp = Shooter();
        Choose(comp.Pawn, 2);
        Choose(comp.Pawn, 1);
        comp.SetPenetrationManual(70);
        string path = Path.GetTempFileName();
        // The state saved includes aura on, manual mode, 70 and the running lock.
        Scribe.SaveToFile(path, comp.parent.ExposeData);

        HediffComp_TDOFireControl loaded = Load(path);
        Assert.Equal(new[] { "Set penetration (now 70)", "Switch auto/manual (now manual)", "Switch aura (now on)" },
            PressCommand(loaded.Pawn).options.Select(o => o.Label));
        // The loaded comp is still inside the lock.
        Assert.Equal(1, loaded.GetEffectivePenetration(20f));

        // An empty save makes every field fall back to its default, and the def-based props still
        // give 100.
        File.WriteAllText(path, "<savegame />");
        loaded = Load(path);
        Assert.Equal(new[] { "Set penetration (now 50)", "Switch auto/manual (now auto)", "Switch aura (now off)" },
            PressCommand(loaded.Pawn).options.Select(o => o.Label));
        Assert.Equal(100, loaded.GetEffectivePenetration(80f));
    }

    /// <summary>
    /// Loads onto a new pawn at (1,1) on the current map, reading the fields before the hediff is
    /// attached.
    /// </summary>
    static HediffComp_TDOFireControl Load(string path)
    {
        Pawn pawn = Spawn(1, 1, Ours);
        HediffWithComps hediff = new HediffWithComps { def = Named<HediffDef>("TDO_QuantumFireControl"), pawn = pawn };
        Scribe.LoadFromFile(path, hediff.ExposeData);
        pawn.health.AddHediff(hediff);
        // Removes the menu left open by the earlier PressCommand, because PressCommand needs
        // exactly one FloatMenu.
        Find.WindowStack.Windows.Clear();
        return hediff.TryGetComp<HediffComp_TDOFireControl>();
    }
}
