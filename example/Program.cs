// The start: does the engine's part on the stand-in (stubs/). Builds a cave scene as a user would in
// the editor, presses the modules' buttons, enters Play, walks, digs, builds, mines, throws a bulb,
// toggles the headlamp, leaves Play, and prints one line for each result.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEngine;
using UnityEngine.InputSystem;
using UltimateProceduralCaves;
using Object = UnityEngine.Object;

static class Program
{
    static Transform player, cam;
    static SimpleFirstPersonController controller;

    static void Main()
    {
        string saves = Path.Combine(Path.GetTempPath(), "upc-example");
        if (Directory.Exists(saves)) Directory.Delete(saves, true);   // every run starts unplayed
        Application.persistentDataPath = saves;

        // ---- the editor: a world, its modules and their profiles
        var world = new GameObject("Cave World").AddComponent<ProceduralWorldGenerator>();   // Reset brings the engine parts
        var network = world.gameObject.AddComponent<CaveNetworkModule>();
        var chambers = world.gameObject.AddComponent<ChambersModule>();
        var biomes = world.gameObject.AddComponent<BiomeModule>();
        var ore = world.gameObject.AddComponent<OreModule>();

        var dripstone = Biome("Dripstone", new Color(0.55f, 0.5f, 0.42f));
        dripstone.stalactites.enabled = dripstone.stalagmites.enabled = true;
        dripstone.stalactites.frequency = dripstone.stalagmites.frequency = 0.6f;
        var grotto = Biome("Mushroom Grotto", new Color(0.3f, 0.45f, 0.3f));
        grotto.propGroups = new[] { new PropGroup {
            name = "Mushrooms", enabled = true, frequency = 1f, maxCount = 40, spacing = 2f, surfaces = PropSurface.Floor,
            prefabs = new[] { new BiomePropPrefab { prefab = Placeholder("Mushroom"), weight = 1f, scaleRange = Vector2.one } } } };
        var mine = Biome("Old Mine", new Color(0.45f, 0.35f, 0.3f));
        mine.oreTypes.AddRange(new[] { OreType.Iron, OreType.Crystal });
        biomes.biomeProfiles.AddRange(new[] { dripstone, grotto, mine });

        var iron = ScriptableObject.CreateInstance<OreProfile>();   // Iron Ore, a metal vein
        var quartz = ScriptableObject.CreateInstance<OreProfile>();
        quartz.oreType = OreType.Crystal; quartz.resourceName = "Quartz"; quartz.tag = "Crystal";
        quartz.kind = OreKind.CrystalCluster; quartz.emissionColor = new Color(0.6f, 0.8f, 1f); quartz.emissionIntensity = 2f;
        ore.oreProfiles.AddRange(new[] { iron, quartz });

        new GameObject("Sun", typeof(Light)).GetComponent<Light>().type = LightType.Directional;

        // ---- the player: body, camera with headlamp, and the tools
        player = new GameObject("Player", typeof(CharacterController)).transform;
        controller = player.gameObject.AddComponent<SimpleFirstPersonController>();
        cam = new GameObject("Camera", typeof(Camera), typeof(Light)) { tag = "MainCamera" }.transform;
        cam.SetParent(player, false);
        cam.localPosition = new Vector3(0f, 0.7f, 0f);
        var headlamp = cam.GetComponent<Light>();
        headlamp.type = LightType.Spot;
        var shovel = player.gameObject.AddComponent<LandscapeShovel>();
        Set(shovel, "digWithLeftMouse", false);                    // the left button belongs to the Ore Shovel
        Set(player.gameObject.AddComponent<OreShovel>(), "terrainShovel", shovel);
        Set(player.gameObject.AddComponent<LightBulbThrower>(), "bulbPrefab",
            Placeholder("Light Bulb", typeof(Rigidbody), typeof(SphereCollider), typeof(Light)));
        Set(player.gameObject.AddComponent<CaveEffects>(), "headlamp", headlamp);

        // ---- the modules' buttons
        Print("Cave network", () =>
        {
            network.GenerateNetwork();
            return $"{network.Network.NodeCount} nodes, {network.Network.EdgeCount} edges, {chambers.Rooms.Count} rooms";
        });
        Print("Biomes", () => { biomes.GenerateBiomes(); return $"{biomes.ZoneCount} zones"; });
        Print("Speleothems", () => $"{biomes.SpeleothemOpCount} fill operations");
        Print("Props", () => $"{biomes.PropCount} placed");
        Print("Ore", () => { ore.GenerateOre(); return null; });                 // counted when mining

        // ---- Play
        Time.captureDeltaTime = 1f / 30f;
        Print("Play", () =>
        {
            EditorApplication.isPlaying = true;
            Frames(1);
            var chunks = world.GetComponentsInChildren<Chunk>();
            return $"{chunks.Length} chunks, {chunks.Sum(c => c.GetComponent<MeshFilter>().sharedMesh.triangles.Length / 3)} triangles";
        });
        Print("Walk", () =>
        {
            Vector3 start = chambers.Rooms.Count > 0
                ? chambers.Rooms.OrderByDescending(r => r.center.y).First().center   // the shallowest room
                : network.Network.nodes.OrderByDescending(n => n.position.y).First().position;
            player.position = start;
            Frames(30);                                                   // lands on the floor
            Aim(LookAround(0f).OrderByDescending(h => h.distance).First().point);   // the way with the most room
            Vector3 from = player.position;
            Hold(Keyboard.current.wKey, 30);
            return $"W held 1 s, from {from.ToString("F1")} to {player.position.ToString("F1")}";
        });
        Print("Dig and build", () =>
        {
            Aim(LookAround(15f).First(h => h.distance > 3.5f && h.distance < 9f).point);   // rock within reach, clear of the body
            Hold(Mouse.current.leftButton, 15);                           // the Ore Shovel digs plain rock through the Landscape Shovel
            Hold(Mouse.current.rightButton, 8);
            return null;                                                  // counted with the save
        });
        Print("Mining", () =>
        {
            int before = ore.DepositCount;
            if (!ore.TryGetNearest(player.position, out var target)) return "no deposit";
            Vector3 away = new Vector3(target.normal.x, 0f, target.normal.z);
            if (away.sqrMagnitude < 0.01f) away = Vector3.ProjectOnPlane(player.position - target.position, Vector3.up);
            Tap(Keyboard.current.spaceKey); Tap(Keyboard.current.spaceKey);   // flies, as the deposit may sit high on a wall
            player.position = target.position + away.normalized * 2f + Vector3.up * 0.5f;   // up to it
            Frames(20);
            Aim(target.position);
            IReadOnlyList<string> toasts = Array.Empty<string>();
            Mouse.current.leftButton.Press();
            for (int i = 0; i < 200 && ore.Deposits.Any(d => d.position == target.position); i++)
            {
                Frames(1);
                var shown = GUI.FrameLabels.Where(l => l.StartsWith("Collected")).Distinct().ToList();
                if (shown.Count > 0) toasts = shown;
            }
            Mouse.current.leftButton.Release();
            Tap(Keyboard.current.spaceKey); Tap(Keyboard.current.spaceKey);   // and walks again
            Frames(1);
            return $"{before} deposits; the nearest ({target.tag}) mined out, {ore.DepositCount} left; toasts: {string.Join(" | ", toasts)}";
        });
        Print("Bulb", () =>
        {
            Tap(Keyboard.current.qKey);
            var bulb = Object.FindObjectsByType<Rigidbody>().FirstOrDefault();
            return bulb != null ? $"thrown with velocity {bulb.linearVelocity.ToString("F1")} m/s" : "none thrown";
        });
        Print("Headlamp", () =>
        {
            bool was = headlamp.enabled;
            Tap(Keyboard.current.fKey);
            return $"{(was ? "on" : "off")} -> F -> {(headlamp.enabled ? "on" : "off")}";
        });
        Print("Culling", () =>
        {
            int Drawn() => world.GetComponentsInChildren<Chunk>().Count(c => c.GetComponent<MeshRenderer>().enabled);
            int ahead = Drawn();
            Look(180f, 0f);
            Frames(3);
            return $"{ahead} chunks drawn, {Drawn()} after turning around";
        });
        Print("Digging", () =>
        {
            string dug = Edits(world.Deformer.Operations);
            EditorApplication.isPlaying = false;                          // leaving Play flushes the save
            string saved = LandscapeDestructionStore.TryLoad(world.SaveId, out var ops) ? Edits(ops) : "nothing";
            world.Deformer.ClearOperations();                             // what a scene reload would drop
            EditorApplication.isPlaying = true;
            Frames(1);                                                    // Start restores the save
            string restored = Edits(world.Deformer.Operations);
            EditorApplication.isPlaying = false;
            return $"{dug} in Play, {saved} in the save file, {restored} after a second Play";
        });
    }

    // ---- helpers: the inspector, placeholders, frames and input

    /// <summary>Runs one step and prints its line, if it has one.</summary>
    static void Print(string what, Func<string> step)
    {
        string line = step();
        if (line != null) Console.WriteLine($"{what}: {line}");
    }

    static string Edits(IEnumerable<LandscapeDeformOperation> ops)
        => $"{ops.Count(o => o.Type == LandscapeDeformType.Carve)} holes and {ops.Count(o => o.Type == LandscapeDeformType.Fill)} builds";

    /// <summary>Sets a private [SerializeField] field as the inspector does.</summary>
    static void Set(Object target, string field, object value)
    {
        var so = new SerializedObject(target);
        so.FindProperty(field).boxedValue = value;
        so.ApplyModifiedProperties();
    }

    static BiomeProfile Biome(string name, Color rock)
    {
        var b = ScriptableObject.CreateInstance<BiomeProfile>();
        b.name = b.biomeName = name;
        b.rockColor = rock;
        return b;
    }

    /// <summary>Stand-in art: a blank prefab with just the components it needs.</summary>
    static GameObject Placeholder(string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        var prefab = PrefabUtility.SaveAsPrefabAsset(go, $"Assets/{name}.prefab");
        Object.DestroyImmediate(go);
        return prefab;
    }

    static void Frames(int n) { for (int i = 0; i < n; i++) EditorApplication.Step(); }

    static void Hold(UnityEngine.InputSystem.Controls.ButtonControl button, int frames)
    {
        button.Press(); Frames(frames); button.Release(); Frames(1);
    }

    static void Tap(UnityEngine.InputSystem.Controls.ButtonControl button) => Hold(button, 1);

    /// <summary>Turns the view by moving the mouse for one frame.</summary>
    static void Look(float yaw, float pitch)
    {
        float degreesPerPixel = controller.mouseSensitivity * 0.05f;
        Mouse.current.delta.Set(new Vector2(yaw, -pitch) / degreesPerPixel);
        Frames(1);
    }

    /// <summary>Moves the mouse so the camera looks at a point.</summary>
    static void Aim(Vector3 point)
    {
        Vector3 d = point - cam.position;
        float yaw = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg, pitch = -Mathf.Asin(d.normalized.y) * Mathf.Rad2Deg;
        Look(Mathf.DeltaAngle(player.eulerAngles.y, yaw), Mathf.DeltaAngle(cam.localEulerAngles.x, pitch));
    }

    /// <summary>What the camera would see, turning round in 20° steps with the given pitch (the host looking around).</summary>
    static RaycastHit[] LookAround(float pitch)
        => Enumerable.Range(0, 18)
            .Select(i => Physics.Raycast(cam.position, Quaternion.Euler(pitch, i * 20f, 0f) * Vector3.forward, out RaycastHit hit, 50f) ? hit : default)
            .Where(hit => hit.collider != null).ToArray();
}
