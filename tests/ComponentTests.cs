/*
 * Single components are tested on small scenes built by hand, without a map: PrefabSpawner,
 * PathSelector, ExampleWheelController and MaterialFactory. Each test builds the GameObjects the
 * component needs, steps a few frames, and checks the objects, materials or physics it leaves
 * behind.
 */
using System;
using System.Reflection;
using Meldelin;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.PostProcessing;
using Xunit;

namespace IslandDefence.Tests
{
    public class PrefabSpawnerComponentTests : SceneTest
    {
        [Fact]
        public void SpawnsTheWeightedPickInPlaceThenRemovesItself()
        {
            // The two objects made while Host.LoadingAssets is set serve as the prefabs. The flag
            // is cleared before the parent and the spawners are made.
            Host.LoadingAssets = true;
            var never = new GameObject("Never");
            var always = new GameObject("Always");
            Host.LoadingAssets = false;
            var parent = new GameObject("Parent");
            // The private total is read by reflection so the test can set it directly.
            FieldInfo total = typeof(PrefabSpawner).GetField("totalSpawnChance", BindingFlags.NonPublic | BindingFlags.Instance);

            for (int seed = 0; seed < 10; seed++)
            {
                // Ten seeds are tried. A weight of 0 must never be picked, whatever the random
                // roll.
                UnityEngine.Random.InitState(seed);
                var go = new GameObject("Spawner " + seed);
                go.transform.SetParent(parent.transform);
                go.transform.position = new Vector3(seed, 2f, 3f);
                go.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
                PrefabSpawner spawner = go.AddComponent<PrefabSpawner>();
                spawner.PrefabSelection = new[]
                {
                    new Meldelin.SpawnDefinition { Prefab = never, Chance = 0f },
                    new Meldelin.SpawnDefinition { Prefab = always, Chance = 1f }
                };
                // The total is set by hand to 1, the sum of the two chances.
                total.SetValue(spawner, 1f);
                Frames(1);

                // After one frame the spawner's own object is gone.
                Assert.True(go == null);
                // Each clone joins the spawner's parent, so the parent holds seed + 1 children.
                Assert.Equal(seed + 1, parent.transform.childCount);
                Transform spawned = parent.transform.GetChild(seed);
                Assert.Equal("Always(Clone)", spawned.name);
                Assert.True(spawned.position == new Vector3(seed, 2f, 3f));
                // The 90-degree yaw is copied, which turns forward to +x.
                Assert.True(spawned.forward == Vector3.right);
            }
            Assert.Null(GameObject.Find("Never(Clone)"));
        }
    }

    public class PathSelectorComponentTests : SceneTest
    {
        private static void SetRouteChosen(bool chosen)
        {
            // The static is replaced by reflection. A null path means no route is chosen.
            SetStatic(typeof(EnemyPathManager), "SelectedGroundPath", chosen ? new NavMeshPath() : null);
        }

        private static void ClickAt(Vector3 screenPoint)
        {
            Input.mousePosition = screenPoint;
            Input.Press("Select");
            Frames(1);
        }

        [Fact]
        public void AClickTogglesItButNotOnWhileARouteIsChosen()
        {
            SetRouteChosen(false);
            try
            {
                // The camera looks straight down at (3, 30, 4) and is orthographic, so the
                // selector below it maps to the screen point "over".
                var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
                cameraObject.transform.position = new Vector3(3f, 30f, 4f);
                cameraObject.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
                Camera camera = cameraObject.AddComponent<Camera>();
                camera.orthographic = true;
                var go = new GameObject("Path Selector");
                go.transform.position = new Vector3(3f, 14f, 4f);
                go.AddComponent<BoxCollider>();
                Renderer look = go.AddComponent<MeshRenderer>();
                PathSelector selector = go.AddComponent<PathSelector>();
                Vector3 over = camera.WorldToScreenPoint(go.transform.position);
                Frames(1);

                // A click at the screen corner misses the collider and leaves the material unset.
                ClickAt(Vector3.zero);
                Assert.False(selector.Selected);
                Assert.Null(look.sharedMaterial);

                ClickAt(over);
                Assert.True(selector.Selected);
                Assert.Equal("Path Selector Chosen", look.sharedMaterial.name);

                SetRouteChosen(true);
                // While a route is chosen, a click turns the selector off and sets "Not Chosen",
                // and a further click does not turn it back on.
                ClickAt(over);
                Assert.False(selector.Selected);
                Assert.Equal("Path Selector Not Chosen", look.sharedMaterial.name);
                ClickAt(over);
                Assert.False(selector.Selected);

                SetRouteChosen(false);
                ClickAt(over);
                Assert.True(selector.Selected);
                Assert.Equal("Path Selector Chosen", look.sharedMaterial.name);
            }
            finally
            {
                // The static route is cleared again even when an assert fails, so later tests do
                // not start with a route chosen.
                SetRouteChosen(false);
            }
        }
    }

    public class WheelControllerComponentTests : SceneTest
    {
        [Fact]
        public void HoldingUpSpinsItAndSetsTheMotionAmount()
        {
            var go = new GameObject("Wheel");
            Rigidbody body = go.AddComponent<Rigidbody>();
            Renderer look = go.AddComponent<MeshRenderer>();
            look.sharedMaterial = new Material(Shader.Find("Standard"));
            ExampleWheelController wheel = go.AddComponent<ExampleWheelController>();
            wheel.acceleration = 20f;
            wheel.motionVectorRenderer = look;
            Frames(2);
            Assert.Equal(Vector3.zero, body.angularVelocity);
            Assert.Equal(0f, look.material.GetFloat("_MotionAmount"));

            Input.Hold("UpArrow");
            Frames(15);
            float spin = body.angularVelocity.x;
            // With acceleration 20, holding Up for 15 frames spins it to between −8 and −11 about
            // x.
            Assert.InRange(spin, -11f, -8f);
            // The motion amount is the spin's size divided by 100.
            Assert.Equal(-spin / 100f, look.material.GetFloat("_MotionAmount"), 4);

            Frames(60);
            Assert.True(body.angularVelocity.x < -30f);
            // Past −30 the raw value would exceed 0.3, but it is held at 0.25.
            Assert.Equal(0.25f, look.material.GetFloat("_MotionAmount"), 4);
        }
    }

    public class MaterialFactoryComponentTests : SceneTest
    {
        [Fact]
        public void OneMaterialPerShaderUntilDisposed()
        {
            var factory = new MaterialFactory();
            Material color = factory.Get("Unlit/Color");
            Material standard = factory.Get("Standard");

            // Materials are cached per shader name, so asking twice gives the same instance.
            Assert.Same(color, factory.Get("Unlit/Color"));
            Assert.NotSame(color, standard);
            Assert.Equal("PostFX - Color", color.name);
            Assert.Equal("PostFX - Standard", standard.name);
            Assert.Same(Shader.Find("Unlit/Color"), color.shader);
            // An unknown shader name throws ArgumentException.
            Assert.Throws<ArgumentException>(() => factory.Get("Hidden/No Such Shader"));

            factory.Dispose();
            Frames(1);
            // Dispose destroys the cached materials, and after a frame Unity's null check sees
            // them as gone.
            Assert.True(color == null);
            Assert.True(standard == null);
            // After Dispose the cache starts again, giving a fresh, live material.
            Material again = factory.Get("Unlit/Color");
            Assert.NotSame(color, again);
            Assert.False(again == null);
        }
    }
}
