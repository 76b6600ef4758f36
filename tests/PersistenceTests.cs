/*
 * Checks that digging outlives Play. A world's operations are written through
 * LandscapeDestructionStore under its SaveId when Play stops, after a quiet delay, or when the
 * component is disabled, and they are read back when the next Play starts. In the editor a save
 * also fills a LandscapeDigInfo asset named after the scene, which the world holds as
 * SavedDigging. A save file, even an empty one, wins over that asset at load. Worlds are recreated
 * between sessions, keeping saves only when asked, so each check reads what the previous session
 * left.
 */
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace UltimateProceduralCaves.Tests
{
    public class PersistenceTests
    {
        [Fact]
        public void DiggingSurvivesLeavingPlayAndComesBackInANewWorld()
        {
            var world = TestWorld.Create();
            TestWorld.Play();
            Assert.True(TestWorld.Down(-5f, 6f, out var surface));
            world.Dig(surface.point, 3f);
            TestWorld.Stop();   // quitting flushes the unsaved dig

            // keepSaves keeps the save file from the first session, so this Play can load it.
            world = TestWorld.Create(keepSaves: true);
            TestWorld.Play();

            // Exactly the one dig is replayed.
            Assert.Single(world.Deformer.Operations);
            Assert.True(TestWorld.Down(-5f, 6f, out var hole));
            Assert.True(hole.point.y < surface.point.y - 2f);

            // Another scene's world at the default Save Id keeps a save of its own.
            TestWorld.Stop();
            world = TestWorld.Create(keepSaves: true);
            SceneManager.ActiveSceneName = "Another scene";
            TestWorld.Play();
            // The first scene's dig is not loaded under another scene's name.
            Assert.Empty(world.Deformer.Operations);
        }

        [Fact]
        public void DiggingSavedInPlayGoesIntoTheScenesAssetWhichTheEditorsTerrainShowsAfterPlay()
        {
            var world = TestWorld.Create();
            world.gameObject.AddComponent<CaveNetworkModule>().GenerateNetwork();   // baked in the scene with its tunnels
            // Leaving Play reloads the scene as it was before Play, before the scripts hear of edit mode.
            EditorApplication.playModeStateChanged += Reload;
            // Subscribed before Play, the handler removes itself on the first EnteredEditMode, so
            // it runs once.
            void Reload(PlayModeStateChange state)
            {
                if (state != PlayModeStateChange.EnteredEditMode) return;
                EditorApplication.playModeStateChanged -= Reload;
                // Drops the asset reference, the edits and the baked operations, leaving the world
                // as it stood before Play.
                world.SavedDigging = null;
                world.Deformer.ClearOperations();
                world.GenerateLandscape();
                world.Deformer.SetBakedOperations(null, false);   // the deformer holds no module edits
            }
            TestWorld.Play();
            Assert.True(TestWorld.Down(-5f, 6f, out var surface));
            var dig = world.Dig(surface.point, 3f);
            TestWorld.Stop();   // quitting saves the dig

            // The asset is named after the active scene.
            var asset = AssetDatabase.LoadAssetAtPath<LandscapeDigInfo>($"Assets/{SceneManager.GetActiveScene().name}_SavedDigging.asset");
            Assert.Equal(new[] { dig }, asset.operations);
            // The world holds the asset again even after the reload cleared its reference.
            Assert.Same(asset, world.SavedDigging);
            Assert.True(TestWorld.Down(-5f, 6f, out var hole));
            Assert.True(hole.point.y < surface.point.y - 2f);
            // The chunks the dig touched keep their tunnels: the terrain is what a full rebuild gives.
            int[] Triangles() => world.GetComponentsInChildren<MeshFilter>().Select(f => f.sharedMesh.triangles.Length).ToArray();
            var shown = Triangles();
            world.GenerateLandscape();
            // Per-mesh triangle counts match a full rebuild, so the chunks the dig touched were
            // not rebuilt without their tunnels.
            Assert.Equal(shown, Triangles());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ASaveFileEvenEmptyBeatsTheSavedDiggingAsset(bool emptySaveFile)
        {
            var world = TestWorld.Create();
            var asset = ScriptableObject.CreateInstance<LandscapeDigInfo>();
            asset.operations.Add(LandscapeDeformOperation.Carve(new Vector3(3f, 6f, 3f), 2f, 1f, 0.5f, 0f, 1f));
            world.SavedDigging = asset;
            // Saves an empty operation list, so a save file exists but holds nothing.
            if (emptySaveFile) LandscapeDestructionStore.Save(world.SaveId, new LandscapeDeformOperation[0]);

            TestWorld.Play();

            // An empty save file gives 0 operations; with no file, the asset's one carve is
            // replayed.
            Assert.Equal(emptySaveFile ? 0 : 1, world.Deformer.Operations.Count);
        }

        [Fact]
        public void AutoSaveWaitsForTheQuietDelayAndDisablingFlushes()
        {
            var world = TestWorld.Create();
            string path = LandscapeDestructionStore.GetSavePath(world.SaveId);
            TestWorld.Play();

            world.Dig(new Vector3(0f, 6f, 0f));
            // 10 × 0.1 s is 1 s.
            TestWorld.Step(10, 0.1f);
            world.Dig(new Vector3(2f, 6f, 0f));   // restarts the 1.5 s wait
            TestWorld.Step(10, 0.1f);
            // Two seconds in total but only 1 s since the last dig, so nothing is written yet.
            Assert.False(File.Exists(path));
            TestWorld.Step(6, 0.1f);
            Assert.True(LandscapeDestructionStore.TryLoad(world.SaveId, out var saved));
            // 1.6 s after the second dig, both digs are saved.
            Assert.Equal(2, saved.Count);

            world.Dig(new Vector3(4f, 6f, 0f));
            // Disabling the world writes the third dig at once, without waiting for the delay.
            world.enabled = false;
            Assert.True(LandscapeDestructionStore.TryLoad(world.SaveId, out saved));
            Assert.Equal(3, saved.Count);
        }

        [Fact]
        public void SaveLoadAndClearDestruction()
        {
            var world = TestWorld.Create();
            TestWorld.Play();
            // Nothing has been saved yet, so there is nothing to load.
            Assert.False(world.LoadDestruction());
            var op = world.Dig(new Vector3(0f, 6f, 0f));
            world.SaveDestruction();
            // Clearing the operations means only the load can bring the dig back.
            world.Deformer.ClearOperations();

            Assert.True(world.LoadDestruction());
            Assert.Equal(op.Center, Assert.Single(world.Deformer.Operations).Center);

            world.ClearDestruction();
            Assert.False(File.Exists(LandscapeDestructionStore.GetSavePath(world.SaveId)));
            Assert.Empty(world.Deformer.Operations);
            Assert.Empty(world.SavedDigging.operations);   // nor does the Saved Digging asset replay it next Play
        }
    }
}
