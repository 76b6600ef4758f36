/*
 * Drives the player-facing components in Play on a generated world. Tests press and release Input
 * System controls and step frames, then read back terrain edits, thrown rigidbodies, the
 * controller's transform, on-screen labels and RenderSettings. Helpers build a player with a
 * CharacterController and a main-camera eye, aim the eye by pitch, press or hold buttons, and
 * record every operation from a world's Deformed event. Sections cover the Landscape Shovel's dig
 * and build rules, the Light Bulb Thrower's cooldown and launch, the first-person controller's
 * movement, flight and lift, the Ore Shovel's mining and pickup toasts, and Cave Effects' lighting
 * blend and restore. Timings assume 60 frames per second.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace UltimateProceduralCaves.Tests
{
    /// <summary>The player's tools and controller in Play on the built world, driven by the stand-in's mouse and keyboard.</summary>
    public class PlayerToolsTests
    {
        // A player (CharacterController, eye camera 0.7 m above its centre) standing on the ground at (x, z), or hovering.
        static GameObject Player(float x, float z, float hover = 0f)
        {
            Assert.True(TestWorld.Down(x, z, out var ground));
            var player = new GameObject("Player");
            // A CharacterController's default capsule is 2 m tall and centred on the object, so
            // 1.02 m puts its base 0.02 m over the ground, plus any hover.
            player.transform.position = ground.point + Vector3.up * (1.02f + hover);
            player.AddComponent<CharacterController>();
            // The MainCamera tag makes this camera Camera.main, which Eye and the tools read.
            var eye = new GameObject("Eye") { tag = "MainCamera" };
            eye.AddComponent<Camera>();
            eye.transform.SetParent(player.transform, false);
            eye.transform.localPosition = Vector3.up * 0.7f;
            return player;
        }

        static Transform Eye => Camera.main.transform;
        /// <summary>
        /// Positive pitch tilts the view down and negative tilts it up, so Aim(-20) looks into the
        /// air and Aim(25) looks at the ground.
        /// </summary>
        static void Aim(float pitch) => Eye.localRotation = Quaternion.Euler(pitch, 0f, 0f);
        static Ray AimRay => new Ray(Eye.position, Eye.forward);

        // Presses for one frame, or holds for the given frames, then releases (the release is seen next frame).
        static void Click(UnityEngine.InputSystem.Controls.ButtonControl button, int frames = 1)
        {
            button.Press();
            TestWorld.Step(frames);
            button.Release();
            TestWorld.Step(1);
        }

        /// <summary>
        /// The list is filled live by the event, so it keeps growing as later frames edit.
        /// </summary>
        static List<LandscapeDeformOperation> Edits(ProceduralWorldGenerator world)
        {
            var ops = new List<LandscapeDeformOperation>();
            world.Deformed += ops.Add;
            return ops;
        }

        // ---------------------------------------------------------------- Landscape Shovel

        [Fact]
        public void ShovelBuildsIntoOpenAirWhileHeldAndDigsWhereAimedAtTheWheelsSize()
        {
            var world = TestWorld.Create();
            TestWorld.Play();
            var player = Player(-8f, -8f);
            var shovel = player.AddComponent<LandscapeShovel>();
            var dug = new List<Vector3>();
            shovel.Dug += dug.Add;
            var ops = Edits(world);

            Aim(-20f);   // up into the open: the aim hits nothing within reach
            Assert.False(Physics.Raycast(AimRay, 10f));
            // Within 0.3 s, edits are tried at 0, 0.12 and 0.24 s.
            Click(Mouse.current.rightButton, 18);   // 0.3 s at 60 fps: an edit every 0.12 s

            // The first lands 5 m out in the air, the second on what it built; the third would touch the body.
            Assert.Equal(2, ops.Count);
            Assert.All(ops, op => Assert.Equal(LandscapeDeformType.Fill, op.Type));
            // With nothing within reach, the first fill goes 5 m along the aim, at the default 1.5
            // m brush.
            Assert.Equal(AimRay.GetPoint(5f), ops[0].Center);
            Assert.Equal(1.5f, ops[0].Radius);
            // The second fill lands on the first one's near face, about 5 − 1.5 = 3.5 m out.
            Assert.InRange(Vector3.Distance(AimRay.origin, ops[1].Center), 3f, 4f);
            Assert.True(Physics.Raycast(AimRay, out var built, 10f));
            // The built ground now lies within 2.5 m of the eye.
            Assert.True(built.distance < 2.5f);

            Mouse.current.scroll.Set(new Vector2(0f, 120f));
            TestWorld.Step(1);
            Mouse.current.scroll.Set(new Vector2(0f, 120f));
            TestWorld.Step(1);
            // Two scroll steps of 120 take the brush from 1.5 m to 2.0 m, 0.25 m per step.
            Assert.Contains(GUI.FrameLabels, l => l.EndsWith("Brush radius: 2.0 m"));

            Aim(25f);   // down at the ground ahead
            Assert.True(Physics.Raycast(AimRay, out var ground, 10f));
            Click(Mouse.current.leftButton);

            Assert.Equal(3, ops.Count);
            Assert.Equal(LandscapeDeformType.Carve, ops[2].Type);
            // A dig is centred where the aim hits, at the current 2 m brush.
            Assert.Equal(ground.point, ops[2].Center);
            Assert.Equal(2f, ops[2].Radius);
            // The shovel's Dug event reports the same centres as the world's operations.
            Assert.Equal(ops.Select(o => o.Center), dug);
            Assert.True(Physics.Raycast(AimRay, out var hole, 10f));
            Assert.True(hole.distance > ground.distance + 1f);

            // A 5 m brush at open air: pushed out past brush, clearance and the body's radius, so it is built.
            shovel.Radius = 5f;
            // Turning around aims into fresh air, away from the mound already built.
            player.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            Aim(-20f);
            Assert.False(Physics.Raycast(AimRay, 10f));
            // Ten frames (about 0.17 s) pass the 0.12 s gap between edits.
            TestWorld.Step(10);
            Click(Mouse.current.rightButton);
            Assert.Equal(4, ops.Count);
            Assert.Equal(LandscapeDeformType.Fill, ops[3].Type);
            // The fill lands 6 m out, not the 5 m used for the 1.5 m brush.
            Assert.Equal(AimRay.GetPoint(6f), ops[3].Center);
        }

        [Fact]
        public void ShovelRefusesEditsAgainstItsBodyAndUnderItsFeet()
        {
            var world = TestWorld.Create();
            TestWorld.Play();
            var player = Player(-8f, -8f);
            var shovel = player.AddComponent<LandscapeShovel>();
            // The under-feet rule is off, so only the rule about the body's clearance is tested
            // first.
            TestWorld.Set(shovel, "blockEditUnderSelf", false);
            var ops = Edits(world);

            // The eye is 1.72 m above the ground, so at 50° down the ground is about 2.2 m along
            // the ray.
            Aim(50f);   // the ground 2 m ahead: within brush + clearance of the body
            Assert.True(Physics.Raycast(AimRay, 10f));
            Click(Mouse.current.leftButton);
            Click(Mouse.current.rightButton);
            Assert.Empty(ops);

            // Hovering 5 m up, straight down: clear of the body, but under the feet.
            player.transform.position += Vector3.up * 5f;
            Aim(90f);
            Click(Mouse.current.leftButton);
            // Straight down from 5 m up, the dig is allowed while the under-feet rule is off.
            Assert.Single(ops);

            TestWorld.Step(10);
            TestWorld.Set(shovel, "blockEditUnderSelf", true);
            Click(Mouse.current.leftButton);
            Click(Mouse.current.rightButton);
            // With the rule on, neither a dig nor a build under the feet is made.
            Assert.Single(ops);
        }

        // ---------------------------------------------------------------- Light Bulb Thrower

        [Fact]
        public void QThrowsOneBulbPerCooldownWithVelocityAndSpin()
        {
            TestWorld.Create();
            TestWorld.Play();
            var player = Player(-8f, -8f);
            var source = new GameObject("Light Bulb");
            source.AddComponent<SphereCollider>().radius = 0.1f;
            source.AddComponent<Rigidbody>();
            source.AddComponent<Light>();
            // The prefab has a collider, a Rigidbody and a Light.
            var prefab = PrefabUtility.SaveAsPrefabAsset(source, "Assets/Light Bulb.prefab");
            Object.DestroyImmediate(source);
            var thrower = player.AddComponent<LightBulbThrower>();
            TestWorld.Set(thrower, "bulbPrefab", prefab);
            Aim(-10f);

            Click(Keyboard.current.qKey);
            Click(Keyboard.current.qKey);   // 0.05 s later: inside the 0.35 s cooldown

            var bulb = Assert.Single(Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None));
            // The bulb spawns 0.6 m in front of the eye.
            Assert.Equal(Eye.position + Eye.forward * 0.6f, bulb.transform.position);
            // Launch velocity is 8 m/s along the view plus 3 m/s up.
            Assert.Equal(Eye.forward * 8f + Vector3.up * 3f, bulb.linearVelocity);
            Assert.Equal(6f, bulb.angularVelocity.magnitude, 3);
            // The bulb ignores collisions with its thrower's body, so it does not strike the
            // player on launch.
            Assert.True(Physics.GetIgnoreCollision(bulb.GetComponent<Collider>(), player.GetComponent<CharacterController>()));

            // Twenty more frames take the cooldown past 0.35 s, so the next Q throws again.
            TestWorld.Step(20);
            Click(Keyboard.current.qKey);
            Assert.Equal(2, Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None).Length);
        }

        [Fact]
        public void ABulbPrefabWithoutARigidbodyLogsItsWarning()
        {
            TestWorld.Create();
            TestWorld.Play();
            var player = Player(-8f, -8f);
            var source = new GameObject("Plain Bulb");
            source.AddComponent<Light>();
            var prefab = PrefabUtility.SaveAsPrefabAsset(source, "Assets/Plain Bulb.prefab");
            Object.DestroyImmediate(source);
            // Not under the camera, it throws from the main camera; a long cooldown holds back no first throw.
            var thrower = new GameObject("Thrower").AddComponent<LightBulbThrower>();
            TestWorld.Set(thrower, "bulbPrefab", prefab);
            TestWorld.Set(thrower, "throwCooldown", 30f);
            var warnings = new List<string>();
            // Records warnings only. The handler is removed in finally so later tests do not
            // collect into this list.
            Application.LogCallback listen = (message, trace, type) => { if (type == LogType.Warning) warnings.Add(message); };
            Application.logMessageReceived += listen;
            try { Click(Keyboard.current.qKey); }
            finally { Application.logMessageReceived -= listen; }
            Assert.Contains(warnings, w => w.Contains("has no Rigidbody"));
        }

        // ---------------------------------------------------------------- First-person controller

        [Fact]
        public void ControllerWalksSprintsTurnsJumpsAndCapturesTheCursor()
        {
            TestWorld.Create();
            TestWorld.Play();
            var player = Player(-8f, -8f);
            player.AddComponent<SimpleFirstPersonController>();
            // Thirty frames let the player fall the 0.02 m gap and be grounded.
            TestWorld.Step(30);   // settles on the ground
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.True(player.GetComponent<CharacterController>().isGrounded);

            Vector3 start = player.transform.position;
            Keyboard.current.wKey.Press();
            TestWorld.Step(30);
            Vector3 walked = player.transform.position - start;
            Keyboard.current.leftShiftKey.Press();
            TestWorld.Step(30);
            Keyboard.current.wKey.Release();
            Keyboard.current.leftShiftKey.Release();
            Vector3 sprinted = player.transform.position - start - walked;
            // Facing +z by default, 30 frames (0.5 s) at 6 m/s cover about 3 m.
            Assert.InRange(walked.z, 2.7f, 3.05f);        // 6 m/s for 0.5 s
            // Sprinting gives 6 × 1.7 × 0.5 ≈ 5.1 m.
            Assert.InRange(sprinted.z, 4.6f, 5.15f);      // × 1.7
            Assert.InRange(walked.x, -0.05f, 0.05f);

            Mouse.current.delta.Set(new Vector2(900f, 2000f));   // × 2 × 0.05: 90° right, pitch clamped up
            TestWorld.Step(1);
            Assert.Equal(90f, player.transform.eulerAngles.y, 2);
            // A vertical delta of 2000 would pitch 200° up, but pitch is held at 85°.
            Assert.Equal(-85f, Mathf.DeltaAngle(0f, Eye.localEulerAngles.x), 2);

            TestWorld.Step(10);
            float ground = player.transform.position.y, top = ground;
            Click(Keyboard.current.spaceKey);
            for (int i = 0; i < 40; i++) { TestWorld.Step(1); top = Mathf.Max(top, player.transform.position.y); }
            // A jump peaks about 1.3 m above the ground.
            Assert.InRange(top - ground, 1.15f, 1.45f);

            Click(Keyboard.current.escapeKey);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Click(Mouse.current.leftButton);
            // Escape frees the cursor, and a left click locks it again.
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }

        [Fact]
        public void DoubleTapOfSpaceTogglesFlyingAndATripleTapOnlyOnce()
        {
            TestWorld.Create();
            TestWorld.Play();
            var player = Player(-8f, -8f);
            var fps = player.AddComponent<SimpleFirstPersonController>();
            TestWorld.Step(20);

            Click(Keyboard.current.spaceKey);
            Click(Keyboard.current.spaceKey);
            Click(Keyboard.current.spaceKey);
            // Three quick taps toggle flight once, not on then off, so the player ends up flying.
            Assert.True(fps.IsFlying);

            float y = player.transform.position.y;
            TestWorld.Step(60);   // no gravity in flight
            Assert.Equal(y, player.transform.position.y, 3);
            Keyboard.current.spaceKey.Press();
            TestWorld.Step(30);
            Keyboard.current.spaceKey.Release();
            // Holding space for 0.5 s lifts the player about 3 m.
            Assert.InRange(player.transform.position.y - y, 2.7f, 3.1f);

            TestWorld.Step(30);
            Click(Keyboard.current.spaceKey);
            Click(Keyboard.current.spaceKey);
            // A second double tap turns flight off, and gravity takes over again.
            Assert.False(fps.IsFlying);
            TestWorld.Step(60);
            Assert.True(player.transform.position.y < y + 0.1f);
        }

        // Runs an action once in its Update: something that builds ground during the frame, after the controller moved.
        sealed class Builder : MonoBehaviour
        {
            public System.Action act;
            /// <summary>
            /// act is cleared after it runs, so each assignment runs once.
            /// </summary>
            void Update() { act?.Invoke(); act = null; }
        }

        [Fact]
        public void GroundBuiltIntoThePlayerLiftsItOnTopTheSameFrame()
        {
            var world = TestWorld.Create();
            TestWorld.Play();
            var player = Player(-8f, -8f);
            player.AddComponent<SimpleFirstPersonController>();
            var builder = new GameObject("Builder").AddComponent<Builder>();
            TestWorld.Step(20);
            // The feet are 1 m below the centre of the 2 m capsule.
            Vector3 feet = player.transform.position + Vector3.down;

            // A bulb thrown looking down lands in the body, which it passes through: no lift.
            var bulb = new GameObject("Bulb");
            bulb.AddComponent<SphereCollider>().radius = 0.25f;
            bulb.AddComponent<Rigidbody>();
            var thrower = player.AddComponent<LightBulbThrower>();
            // The bulb object is saved as a prefab, then its scene copy is destroyed.
            TestWorld.Set(thrower, "bulbPrefab", PrefabUtility.SaveAsPrefabAsset(bulb, "Assets/Bulb.prefab"));
            Object.DestroyImmediate(bulb);
            // A mouse delta of -600 on y, × 2 × 0.05, pitches the view 60° down.
            Mouse.current.delta.Set(new Vector2(0f, -600f));   // 60° down
            TestWorld.Step(1);
            Assert.True(thrower.TryThrow());
            TestWorld.Step(2);
            // The player's height is unchanged.
            Assert.Equal(feet.y + 1f, player.transform.position.y, 2);

            // Fills a 1 m sphere at the feet during Builder's Update, after the controller has
            // moved that frame.
            builder.act = () => world.Fill(feet, 1f);
            TestWorld.Step(1);

            // The terrain's top under the player (the ray from above passes the player's own capsule).
            float top = Physics.RaycastAll(new Ray(feet + Vector3.up * 50f, Vector3.down), 100f)
                .Where(h => h.collider is MeshCollider).Max(h => h.point.y);
            Assert.True(top > feet.y + 1f);
            // The capsule's base sits within −0.2 to +0.3 m of the new top.
            Assert.InRange(player.transform.position.y - 1f - top, -0.2f, 0.3f);
        }

        // ---------------------------------------------------------------- Ore Shovel

        // A built world with a cave network and ore (one "Iron Ore" resource), and an eye 2.5 m off
        // the deposit with the most chunks, aimed at it, carrying an Ore Shovel linked to a Landscape Shovel.
        static (OreModule ore, OreShovel shovel, OreDeposit aimed) OreWorld()
        {
            var world = TestWorld.Create();
            var ore = world.gameObject.AddComponent<OreModule>();
            var iron = ScriptableObject.CreateInstance<OreProfile>();
            ore.oreProfiles.Add(iron);
            // Mined ore neither carries over between sessions nor regrows, so chunk counts change
            // only by the clicks.
            ore.persistMinedOre = ore.refillOre = false;
            ore.miningChunkSize = 0.1f;
            world.GenerateLandscape();
            ore.NetworkModule.GenerateNetwork();
            ore.GenerateOre();
            TestWorld.Play();
            // The deposit with the most chunks survives the three mines without being emptied.
            var aimed = ore.Deposits.OrderByDescending(d => d.chunksLeft).First();
            var eye = new GameObject("Eye") { tag = "MainCamera" };
            eye.AddComponent<Camera>();
            eye.transform.position = aimed.position + aimed.normal * 2.5f;
            // The eye sits 2.5 m out along the normal, looking back at the deposit.
            eye.transform.rotation = Quaternion.LookRotation(-aimed.normal);
            var terrainShovel = eye.AddComponent<LandscapeShovel>();
            // The landscape shovel's own left-mouse dig is off; the dig on plain rock below goes
            // through the ore shovel linked to it.
            TestWorld.Set(terrainShovel, "digWithLeftMouse", false);
            var shovel = eye.AddComponent<OreShovel>();
            TestWorld.Set(shovel, "terrainShovel", terrainShovel);
            return (ore, shovel, aimed);
        }

        /// <summary>
        /// Labels repeat every frame, so Distinct leaves one entry per toast.
        /// </summary>
        static string[] Toasts => GUI.FrameLabels.Where(l => l.StartsWith("Collected")).Distinct().ToArray();

        [Fact]
        public void HoldingLeftMinesTheAimedDepositChunkByChunkAndDigsPlainRock()
        {
            var (ore, _, aimed) = OreWorld();
            var mined = new List<OreDeposit>();
            ore.ChunkMined += mined.Add;
            var ops = Edits(ore.Landscape);

            // Within 0.4 s, chunks are taken at 0, 0.18 and 0.36 s.
            Click(Mouse.current.leftButton, 24);   // 0.4 s: a chunk every 0.18 s

            Assert.Equal(3, mined.Count);
            Assert.All(mined, d => Assert.Equal(aimed.position, d.position));
            Assert.Equal(aimed.chunksLeft - 3, ore.Deposits.Single(d => d.position == aimed.position).chunksLeft);
            Assert.Equal(new[] { "Collected x3 Iron Ore" }, Toasts);
            // Mining a deposit makes no terrain edit.
            Assert.Empty(ops);

            // Plain rock: the surface seen from above, far from the cave's ore.
            Assert.True(TestWorld.Down(-8f, -8f, out var ground));
            Eye.position = ground.point + Vector3.up * 3f;
            Eye.rotation = Quaternion.LookRotation(Vector3.down);
            // Twelve frames (0.2 s) pass the 0.18 s gap before the next click.
            TestWorld.Step(12);
            Click(Mouse.current.leftButton);
            Assert.Equal(3, mined.Count);
            var op = Assert.Single(ops);
            Assert.Equal(LandscapeDeformType.Carve, op.Type);
            // On rock with no ore, the click carves where the aim hits.
            Assert.True(Vector3.Distance(ground.point, op.Center) < 1e-3f);
        }

        [Fact]
        public void PickupsWithinTheMergeWindowStackIntoOneToastAndFade()
        {
            OreWorld();
            Click(Mouse.current.leftButton);
            TestWorld.Step(18);
            Click(Mouse.current.leftButton);   // 0.35 s after the first: merged
            Assert.Equal(new[] { "Collected x2 Iron Ore" }, Toasts);

            // Ninety frames (1.5 s) later, the next pickup starts a new toast, and the first one
            // is still shown.
            TestWorld.Step(90);                // 1.5 s: past the merge window, still held on screen
            Click(Mouse.current.leftButton);
            Assert.Equal(new[] { "Collected x2 Iron Ore", "Collected Iron Ore" }, Toasts);

            // 130 more frames (about 2.2 s) clear every toast.
            TestWorld.Step(130);               // past hold + fade: gone
            Assert.Empty(Toasts);
        }

        // ---------------------------------------------------------------- Cave Effects

        // A built world whose every biome zone is one profile; an eye with a white headlamp carrying Cave Effects.
        static (BiomeModule biomes, CaveEffects effects, Light lamp, BiomeProfile ember) EffectsWorld()
        {
            var world = TestWorld.Create();
            world.gameObject.AddComponent<ChambersModule>();
            world.GetComponent<CaveNetworkModule>().chamberRadius = new Vector2(2f, 2.5f);   // rooms that fit the small world
            var biomes = world.gameObject.AddComponent<BiomeModule>();
            var ember = ScriptableObject.CreateInstance<BiomeProfile>();
            ember.ambientColor = new Color(0.4f, 0.1f, 0f);
            ember.fogColor = new Color(0.6f, 0.2f, 0.1f);
            ember.fogDensity = 0.08f;
            ember.lightColor = new Color(1f, 0.5f, 0.2f);
            ember.lightIntensity = 2.5f;
            biomes.biomeProfiles = new List<BiomeProfile> { ember };
            biomes.generateSpeleothems = biomes.generateProps = false;
            world.GenerateLandscape();
            biomes.GenerateBiomes();

            // A baseline of RenderSettings that Cave Effects must give back when disabled.
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Skybox;
            RenderSettings.ambientLight = new Color(0.3f, 0.3f, 0.3f);
            RenderSettings.fog = false;
            RenderSettings.fogColor = Color.gray;
            RenderSettings.fogDensity = 0.01f;
            var eye = new GameObject("Eye") { tag = "MainCamera" };
            eye.AddComponent<Camera>();
            var lamp = new GameObject("Headlamp").AddComponent<Light>();
            lamp.transform.SetParent(eye.transform, false);
            var effects = eye.AddComponent<CaveEffects>();
            TestWorld.Set(effects, "headlamp", lamp);
            // The headlamp's intensity follows the biome, not only its colour.
            effects.driveHeadlampIntensity = true;
            return (biomes, effects, lamp, ember);
        }

        /// <summary>
        /// Compares the summed absolute difference of r, g and b against 0.003, ignoring alpha.
        /// </summary>
        static void Near(Color expected, Color actual) =>
            Assert.True(Mathf.Abs(expected.r - actual.r) + Mathf.Abs(expected.g - actual.g) + Mathf.Abs(expected.b - actual.b) < 0.003f, $"{expected} vs {actual}");

        [Fact]
        public void CaveEffectsBlendTheSceneTowardTheBiomeAndFTogglesTheHeadlamp()
        {
            var (biomes, effects, lamp, ember) = EffectsWorld();
            TestWorld.Play();
            // Cave Effects turns off the biome module's own ambience while it runs.
            Assert.False(biomes.applyAmbience);   // taken over

            // 180 frames at 60 fps is 3 s.
            TestWorld.Step(180);   // 3 s at blend speed 3

            Assert.Equal(UnityEngine.Rendering.AmbientMode.Flat, RenderSettings.ambientMode);
            // The ambient colour is the biome's ambient plus caveLightColor × 0.15.
            Near(ember.ambientColor + effects.caveLightColor * 0.15f, RenderSettings.ambientLight);
            Assert.True(RenderSettings.fog);
            Near(ember.fogColor, RenderSettings.fogColor);
            // Fog density is the biome's scaled by 0.35: 0.08 × 0.35 = 0.028.
            Assert.Equal(0.08f * 0.35f, RenderSettings.fogDensity, 4);
            Near(ember.lightColor, lamp.color);
            Assert.Equal(2.5f, lamp.intensity, 2);

            Click(Keyboard.current.fKey);
            // F switches the headlamp off, and a second F switches it back on.
            Assert.False(lamp.enabled);
            Click(Keyboard.current.fKey);
            Assert.True(lamp.enabled);
        }

        [Fact]
        public void DisablingCaveEffectsRestoresTheLightingAndHandsTheAmbienceBack()
        {
            var (biomes, effects, lamp, _) = EffectsWorld();
            // Sixty frames give the blend time to change the lighting before it is disabled.
            TestWorld.Play(60);

            effects.enabled = false;

            Assert.Equal(UnityEngine.Rendering.AmbientMode.Skybox, RenderSettings.ambientMode);
            Assert.Equal(new Color(0.3f, 0.3f, 0.3f), RenderSettings.ambientLight);
            Assert.False(RenderSettings.fog);
            Assert.Equal(Color.gray, RenderSettings.fogColor);
            Assert.Equal(0.01f, RenderSettings.fogDensity);
            // The lamp gets back its starting colour and intensity, white and 1.
            Assert.Equal(Color.white, lamp.color);
            Assert.Equal(1f, lamp.intensity);
            // The biome module's ambience is switched back on.
            Assert.True(biomes.applyAmbience);

            // A module that had the ambience off keeps it off.
            biomes.applyAmbience = false;
            effects.enabled = true;
            effects.enabled = false;
            // Disabling restores the module's earlier setting, so one that had the ambience off
            // before stays off.
            Assert.False(biomes.applyAmbience);
        }
    }
}
