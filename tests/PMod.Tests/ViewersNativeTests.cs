/*
 * Drives the mod's debug console commands and the native simulation's callbacks within attempts on
 * the shared World, observing them through the recorded GL primitives, GUI records, pad rumble and
 * GlobalWork. Drawings, labels and overlays are toggled on, checked, and toggled off again, and
 * End resets sticks, console and attempt so no state leaks into the next test. Other tests cover
 * CollisionHelper's ray queries against boxes placed directly, save and load of state with
 * rerecord counting, and CompareByteArrays.
 */
using System.Linq;
using DefineEnum;
using PMod.Category;
using PMod.Debug;
using PMod.Gameplay;
using PMod.SaveState;
using PMod.Simulation;
using UnityEngine;
using Xunit;

// Debug viewers, the native simulation's calls into the mod, and save states (jobs 18, 19, 20).
public class ViewersNativeTests {
    public ViewersNativeTests() => World.Boot();

    private static GlobalWork gWork => World.Get<GlobalWork>();

    /// <summary>
    /// True when any recorded vertex lies within 0.002 of v.
    /// </summary>
    private static bool Drawn(Vector3 v) => GL.Recorded.Any(p => p.vertices.Any(x => (x - v).magnitude < 0.002f));

    /// <summary>
    /// A total of 0 means nothing at all was drawn in the last frame.
    /// </summary>
    private static int VertexCount() => GL.Recorded.Sum(p => p.vertices.Count);

    private static bool Shown(string text) => GUIRecorder.Records.Any(r => r.Text == text);

    /// <summary>
    /// One frame after the command lets toggled drawings and overlays render before the test looks
    /// at the recorders.
    /// </summary>
    private static string Run(string command) {
        string output = World.Console(command);
        World.Frames(1);
        return output;
    }

    private static void Stick(float ly, float ry) {
        World.Pad.leftStick = new Vector2(0, ly);
        World.Pad.rightStick = new Vector2(0, ry);
    }

    // Sets the katamari just before object 1, facing it, and rolls it into the object for two ticks.
    private static void RollIntoProp1(GameManager game) {
        SimulationMethods.GetKatamariTranslation(0, out _, out _, out _, out float dir, out _, out _);
        // Sin and Cos of the heading give the forward direction on the XZ plane, so the katamari
        // is placed 0.3 behind prop 1 and facing it.
        game.moveRequest = gWork.listProp[1].transform.position - new Vector3(Mathf.Sin(dir), 0, Mathf.Cos(dir)) * 0.3f;
        World.Ticks(game, 1);
        Stick(1, 1);
        World.Ticks(game, 2);
    }

    /// <summary>
    /// Sticks go back to zero before quitting, since the pad is shared.
    /// </summary>
    private static void End(GameManager game) {
        Stick(0, 0);
        World.CloseConsole();
        game.Quit();
        World.Frames(2);
    }

    [Fact]
    public void EachDrawingTogglesOnAndOffShowingTheSimulationsGeometryAndLabels() {
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS2, CATEGORY_TAG.ENDLESS);
        Vector3 p1 = gWork.listProp[1].transform.position, p2 = gWork.listProp[2].transform.position;
        // The diameter is in centimetres, so /200 gives the radius in metres: a 30 cm ball puts
        // its bottom 0.15 below its centre.
        Vector3 ballBottom = gWork.katamariPosition - new Vector3(0, gWork.katamariDiameter[0] / 200f, 0);
        // Each drawing is paired with one vertex it must produce; several sit 0.05 (or 0.0525)
        // from prop 1 on each axis.
        var drawings = new (string name, Vector3 vertex)[] {
            ("objectboxes", p1 - new Vector3(0.05f, 0.05f, 0.05f)),
            ("vaultpoints", p1 + new Vector3(0.0525f, 0.0525f, 0.0525f)),
            ("collisionmesh", p1 + new Vector3(-0.05f, -0.05f, 0.05f)),
            ("katamaricollision", ballBottom),
            ("zones", new Vector3(2f, 0.005f, 4f)),
            ("objectpaths", new Vector3(0.5f, 0.005f, 1.5f)),
            ("objectaabbs 1", p1 + new Vector3(0.05f, 0.05f, 0.05f)),
            ("objectmesh 2", p2 + new Vector3(0.05f, -0.05f, 0.05f)),
        };
        foreach (var (name, vertex) in drawings) {
            Assert.Contains("Toggled drawing", Run("draw " + name));
            Assert.True(Drawn(vertex), name);
            Run("draw " + name);
            // Toggling a drawing a second time removes all of its geometry.
            Assert.Equal(0, VertexCount());
        }

        // Labels are placed again when the game time moves.
        Run("draw objectinfo katamarimotion");
        Run("debug katraylabels");
        World.Ticks(game, 1);
        // Labels appear only after a game tick, and a tick after they are toggled off they are
        // gone.
        Assert.True(Shown("0x6/0") && Shown("4") && Shown("<color=black>katamari turn: 0.00</color>"));
        Run("draw objectinfo katamarimotion");
        Run("debug katraylabels");
        World.Ticks(game, 1);
        Assert.False(Shown("0x6/0") || Shown("4") || Shown("<color=black>katamari turn: 0.00</color>"));

        PointViewer points = World.Get<PointViewer>();
        points.AddPoint(new SimWorldSpacePointSource(0x16DFF0), new ConstantColorSource(Color.green));
        World.Frames(1);
        // The test expects this point at the ball's bottom, drawn with corners offset by half on
        // each axis; for a 30 cm ball, half is 0.015.
        float half = 0.0005f * gWork.katamariDiameter[0];
        Assert.True(Drawn(ballBottom + new Vector3(half, half, half)));
        points.ClearPoints();
        World.Frames(1);
        Assert.Equal(0, VertexCount());
        End(game);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void TheKatamariDrawingsMakeTheKatamariAndItsObjectsTransparent() {
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS2, CATEGORY_TAG.ENDLESS);
        game.collectRequests.Add(1);
        World.Ticks(game, 1);
        // Local helpers read the alpha of a renderer's material, for the katamari, the collected
        // prop 1 and the free prop 2.
        float Alpha(GameObject o) => o.GetComponent<MeshRenderer>().material.color.a;
        (float, float, float) Alphas() => (Alpha(gWork.player[0].katamari), Alpha(gWork.listProp[1].gameObject), Alpha(gWork.listProp[2].gameObject));
        Run("draw katamarimotion");
        Assert.Equal((0f, 1f, 1f), Alphas());
        // This toggles motion off and collision on, so collision alone turns both the katamari and
        // its attached prop transparent, while motion alone turned only the katamari transparent.
        Run("draw katamarimotion katamaricollision");
        Assert.Equal((0f, 0f, 1f), Alphas());
        Run("draw katamaricollision");
        Assert.Equal((1f, 1f, 1f), Alphas());
        End(game);
    }

    [Fact]
    public void ObjectRoamingDrawsFromTheRoamingProp() {
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS1, CATEGORY_TAG.ENDLESS);
        Assert.Contains("Toggled drawing", Run("draw objectroaming"));
        // The drawing is expected at prop 300's position.
        Assert.True(Drawn(gWork.listProp[300].transform.position));
        Run("draw objectroaming");
        Assert.Equal(0, VertexCount());
        End(game);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void DrawChecksEveryNameBeforeTogglingAny() {
        // Outside an attempt, draw is refused.
        Assert.Contains("game physics inactive", World.Console("draw objectaabbs 1"));
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS2, CATEGORY_TAG.ENDLESS);
        // Every error case below is refused before anything is toggled, so no vertices are drawn
        // until the valid command.
        Assert.Contains("unknown drawing", Run("draw objectboxes nosuch"));
        Assert.Contains("needs an object index", Run("draw objectboxes objectaabbs"));
        Assert.Contains("no drawing named", Run("draw"));
        Assert.Contains("no object has the index", Run("draw objectaabbs 99"));
        Assert.Equal(0, VertexCount());
        Run("draw objectaabbs 1");
        Assert.NotEqual(0, VertexCount());
        Run("draw objectaabbs 1");
        Run("draw objectboxes");
        End(game);
        // Ending the attempt leaves nothing drawn, even with objectboxes still toggled on.
        Assert.Equal(0, VertexCount());
        World.Console("draw objectboxes");
        World.CloseConsole();
    }

    [Fact]
    public void OverlayCyclesItsValueSetsAtThePlaceSetvalueGives() {
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS2, CATEGORY_TAG.ENDLESS);
        // overlayX sets the overlay box's x position, checked as 300 once the overlay shows.
        Run("setvalue overlayX 300");
        Run("overlay");
        GUIRecord box = GUIRecorder.Records.Single(r => r.Kind == "Box" && r.Text.Contains("Katamari"));
        Assert.Equal(300f, box.Rect.x);
        Assert.Contains("diameter: 30.00 cm", box.Text);
        // Two more presses reach the Simulation view, and a fourth hides the overlay.
        Run("overlay");
        Run("overlay");
        // The tick count is read from simulation memory as an Int32, which the overlay must match.
        int ticks = System.BitConverter.ToInt32(World.Get<SimulationMemory>().Read(SimulationValues.SIMULATION_TICKS), 0);
        Assert.Contains($"ticks: {ticks}", GUIRecorder.Records.Single(r => r.Text.Contains("Simulation")).Text);
        Run("overlay");
        Assert.DoesNotContain(GUIRecorder.Records, r => r.Text.StartsWith("<color=yellow>"));
        Assert.Contains("no value named 'nosuch'", Run("setvalue nosuch 1"));
        Assert.Contains("overlayX</color>: <color=#ffd866>300", Run("setvalue"));
        Run("setvalue overlayX 10");
        bool fps = GameDebug.canDisplayFPS;
        Run("showfps");
        // showfps flips GameDebug.canDisplayFPS; the second call flips it back.
        Assert.NotEqual(fps, GameDebug.canDisplayFPS);
        Run("showfps");
        End(game);
    }

    [Fact]
    public void TheNativeSimulationCallsTheModBackAtItsMoments() {
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS2, CATEGORY_TAG.ENDLESS);
        // Placement: the simulation holds each prop under the control index the mod gave it.
        Assert.Contains("ctrlIndex=4, name=mono_0023", World.Console("debug internalname 4"));
        World.CloseConsole();
        // Props 1 to 6 hold their own list index as their control index.
        Assert.All(Enumerable.Range(1, 6), i => Assert.Equal(i, gWork.listProp[i].monoControlIndex));

        // Rolling at a prop: the ray ahead (CollisionHelper over the engine's raycast) hits its box.
        SimulationMethods.GetKatamariTranslation(0, out _, out _, out _, out float dir, out _, out _);
        Vector3 ahead = new Vector3(Mathf.Sin(dir), 0, Mathf.Cos(dir)), p1 = gWork.listProp[1].transform.position;
        SimulationNativeMethods.ResetCollisionEvents();
        // Recording is enabled after a reset, so the event text below holds only this roll's
        // queries.
        SimulationNativeMethods.GetCollisionEvents().enableRecording = true;
        game.moveRequest = p1 - ahead * 0.3f;
        World.Ticks(game, 1);
        Stick(1, 1);
        World.Ticks(game, 2);
        ParticleManager particles = game.simulation.GetComponent<ParticleManager>();
        Vector3 impact = particles.lastVfxPosition;
        // The impact lies within 0.051 of prop 1's centre on X and Z (its box reaches 0.05 from
        // the centre) and at height 0.
        Assert.True(System.Math.Abs(impact.x - p1.x) < 0.051f && System.Math.Abs(impact.z - p1.z) < 0.051f && impact.y == 0f);
        Assert.Contains("GetHitCount(1)", SimulationNativeMethods.GetCollisionEvents().ToString());
        // The rumble strengths, 76 here and 127 on braking, are the values the test expects the
        // simulation to set.
        Assert.Equal(76, World.Pad.MotorStrengthL);
        SimulationNativeMethods.ResetCollisionEvents();

        // Pulling back while rolling forward brakes (dust, a rumble); opposite sticks spin.
        Stick(-1, -1);
        World.Ticks(game, 1);
        Assert.Equal(1, particles.lastVfxID);
        Assert.Equal(127, World.Pad.MotorStrengthL);
        Stick(1, -1);
        World.Ticks(game, 3);
        Stick(0, 0);
        World.Ticks(game, 1);
        // Three ticks of opposite sticks count as one spin.
        Assert.Equal(1, World.Get<PModGameplay>().CurrentRunOverallStats().spinCount);
        Assert.Equal(1, game.simulation.lastAnimationID);

        // The prince stands behind the turned katamari; the camera looks where it heads.
        SimulationMethods.GetKatamariTranslation(0, out float x, out float y, out float z, out dir, out _, out _);
        ahead = new Vector3(Mathf.Sin(dir), 0, Mathf.Cos(dir));
        // The prince stands one radius plus 0.05 behind the katamari's centre, along its heading.
        Vector3 prince = new Vector3(x, y, z) - ahead * (gWork.katamariDiameter[0] / 200f + 0.05f);
        Assert.True((gWork.player[0].objOuji.transform.position - prince).magnitude < 0.001f);
        Assert.True((gWork.player[0].mFollowCamera.transform.forward - ahead).magnitude < 0.001f);

        // Collecting the moving prop (move type 0) asks for the first-moving-object message.
        game.collectRequests.Add(6);
        World.Ticks(game, 1);
        Assert.True(gWork.monoCtrlIndex[6].isCheck1StMessage);
        End(game);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void LoghitsLogsEachHitQueryWhileOn() {
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS2, CATEGORY_TAG.ENDLESS);
        var log = new System.IO.StringWriter();
        // stderr is swapped for a StringWriter and restored before the asserts, so a failing
        // assert leaves it as it was.
        System.IO.TextWriter stderr = System.Console.Error;
        System.Console.SetError(log);
        Assert.Contains("Turned hit logging", Run("debug loghits"));
        World.CloseConsole();
        RollIntoProp1(game);
        Run("debug loghits");
        // The log is captured as soon as logging is turned off; the two later ticks must add
        // nothing, which the last assert checks.
        string logged = log.ToString();
        World.Ticks(game, 2);
        System.Console.SetError(stderr);
        Assert.Contains("Simulation hit event: DoHit(", logged);
        Assert.Contains("Simulation hit event: CachedPoint(", logged);
        Assert.Contains("Simulation hit event: GetHitCount(1)", logged);
        Assert.Contains("Simulation hit event: GetHitAttribute(0,0)", logged);
        Assert.Equal(logged, log.ToString());
        End(game);
    }

    [Fact]
    public void DrawhitsDrawsTheLatestTicksRayAndACubeWhereItHitsAnObject() {
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS2, CATEGORY_TAG.ENDLESS);
        Assert.Contains("Turned hit drawing", Run("debug drawhits"));
        World.CloseConsole();
        RollIntoProp1(game);
        World.Frames(1);
        GLPrimitive[] drawn = GL.Recorded.Where(p => p.vertices.Count > 0).ToArray();
        // The cube comes first in cyan with 24 vertices, then the ray as one green line of 2.
        Assert.Equal(new[] { Color.cyan, Color.green }, drawn.Select(p => p.color));
        Assert.Equal(24, drawn[0].vertices.Count);
        Assert.Equal(2, drawn[1].vertices.Count);
        Run("debug drawhits");
        World.Frames(1);
        Assert.Equal(0, VertexCount());
        End(game);
    }

    [Fact]
    public void DoHitWithoutObjectsAnswersTheNearestSurfaceTypeItAllows() {
        // Three boxes at x = 1, 2 and 3 carry surface types 30, 26 and 5.
        var boxes = new[] { 30, 26, 5 }.Select((type, i) => {
            GameObject box = new GameObject("surface");
            box.transform.position = new Vector3(1 + i, 100, 0);
            box.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
            box.AddComponent<HitAttribute>().Attribute = (HitAttribute.eHitAttribute)type;
            return box;
        }).ToArray();
        Vector3 from = new Vector3(0, 100, 0);
        // Without objects, the nearest box (type 30) is passed over, and the call answers 26 from
        // the box at x = 2; its near face is at 2 − 0.25 = 1.75.
        Assert.Equal(26, CollisionHelper.DoHit(from, from + Vector3.right * 10, false, false, 0));
        float x = 0, y = 0, z = 0;
        int attribute = -1;
        CollisionHelper.GetImpactPoint(0, ref x, ref y, ref z);
        Assert.Equal(new Vector3(1.75f, 100, 0), new Vector3(x, y, z));
        CollisionHelper.GetImpactPoint(1, ref x, ref y, ref z);
        CollisionHelper.GetHitAttribute(1, ref attribute);
        // Only one hit is kept, so reading index 1 leaves zeros.
        Assert.Equal((1, Vector3.zero, 0), (CollisionHelper.GetHitCount(), new Vector3(x, y, z), attribute));
        // A ray pointing away from every box answers −1 and resets the hit count to 0.
        Assert.Equal(-1, CollisionHelper.DoHit(from, from + Vector3.left * 10, false, false, 0));
        Assert.Equal(0, CollisionHelper.GetHitCount());

        // With objects: every prop box on the ray, nearest first.
        foreach (GameObject box in boxes) box.layer = LayerMask.NameToLayer("Prop");
        // On the Prop layer, each box is reported, ordered by distance, so index 2 is the
        // farthest, type 5.
        Assert.Equal(3, CollisionHelper.DoHit(from, from + Vector3.right * 10, true, false, 0));
        CollisionHelper.GetHitAttribute(2, ref attribute);
        Assert.Equal(5, attribute);
        foreach (GameObject box in boxes) Object.Destroy(box);
    }

    [Fact]
    public void SavestateThenLoadstateRestoresTheKatamariAndCountsARerecord() {
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS2, CATEGORY_TAG.ENDLESS);
        PModGameplay gameplay = World.Get<PModGameplay>();
        game.collectRequests.Add(1);
        Stick(1, 1);
        World.Ticks(game, 3);
        // Freezing before the save and the load holds the simulation still, so the recorded values
        // are exactly what the state holds.
        Run("freeze on");
        Vector3 at = gWork.katamariPosition, p3 = gWork.listProp[3].transform.position;
        uint time = gWork.u32GameTime;
        Assert.Contains("Savestate created.", Run("savestate"));
        Run("freeze off");

        // After the save: growth, a second collection and a moved prop, each undone by the load.
        game.growRequest = 20;
        game.collectRequests.Add(2);
        gWork.listProp[3].transform.position += Vector3.up;
        World.Ticks(game, 3);
        Assert.Equal(2, gameplay.AttachedObjectCount());
        Run("freeze on");
        Assert.Contains("Savestate loaded.", Run("loadstate"));
        SimulationMethods.GetKatamariTranslation(0, out float x, out float y, out float z, out _, out _, out _);
        Assert.Equal(at, new Vector3(x, y, z));
        // The diameter returns to 30 both in GlobalWork and in the native simulation.
        Assert.Equal((at, 30f), (gWork.katamariPosition, gWork.katamariDiameter[0]));
        Assert.Equal(30f, NativeSimulation.SimGetKatamariDiameter(0));
        Assert.Equal(time, gWork.u32GameTime);
        Assert.Equal(p3, gWork.listProp[3].transform.position);
        Assert.Equal((1, false), (gameplay.AttachedObjectCount(), gWork.listProp[2].IsAttachedToKatamari));
        Assert.Equal(new[] { 1 }, gameplay.AttachedObjectOrder());
        // The load counts as one rerecord for this attempt.
        Assert.Equal(1, gameplay.CurrentAttemptRerecords());
        Run("freeze off");
        End(game);
    }

    [Fact]
    public void AStateLoadsOnlyInTheAttemptAndAreaItWasSavedIn() {
        // With no attempt there is nothing to save.
        Assert.Contains("Savestate failed.", World.Console("savestate"));
        GameManager game = World.Attempt(GAMEINFO_MIS.MAS2, CATEGORY_TAG.ENDLESS);
        Assert.Contains("Loadstate failed.", Run("loadstate"));
        Assert.Contains("Unrecognized argument", Run("savestate now"));
        Run("savestate");
        game.ChangeArea(1);
        // A state saved in the first area does not load after the area changes, while one saved in
        // the new area does.
        Assert.Contains("Loadstate failed.", Run("loadstate"));
        Run("savestate");
        Run("loadstate");
        Assert.Equal(1, World.Get<SaveStateManager>().GetAttemptRerecords());
        End(game);
        game = World.Attempt(GAMEINFO_MIS.MAS2, CATEGORY_TAG.ENDLESS);
        // A new attempt starts at 0 rerecords and cannot load the previous attempt's state.
        Assert.Equal(0, World.Get<SaveStateManager>().GetAttemptRerecords());
        Assert.Contains("Loadstate failed.", Run("loadstate"));
        End(game);
    }

    [Fact]
    public void CompareByteArraysGivesTheRunsThatDiffer() {
        var runs = DeterminismTest.CompareByteArrays(new byte[] { 0, 1, 1, 0, 1 }, new byte[] { 0, 2, 2, 0, 2 });
        // The arrays differ at index 1 for 2 bytes and at index 4 for 1 byte; arrays of different
        // lengths give no runs.
        Assert.Equal(new[] { (1, 2), (4, 1) }, runs.Select(r => (r.offset, r.length)));
        Assert.Empty(DeterminismTest.CompareByteArrays(new byte[2], new byte[3]));
    }
}
