/*
 * Recreates the game's scene objects in code, in a fixed order. Make parents each object, adds its
 * components and runs its setup while the object is inactive, then activates it. Manager<T> wraps
 * Make for single-component root objects named after their type. The Canvas is filled with plain
 * children and prefab instances while inactive, then activated at once. The camera is made before
 * GameLoader, which is made last.
 */
using System;
using IslandDefence;
using UnityEngine;

namespace Play
{
    /// <summary>
    /// Lays out what the game's scene held, in an order where each Awake finds what it reads: every
    /// object gets its inspector values and children while inactive, then is activated.
    /// </summary>
    public static class SceneBuilder
    {
        /// <summary>
        /// Each name yields a wave preview definition with five placeholder sprites for levels 0 to
        /// 4, such as "Scout 0" to "Scout 4".
        /// </summary>
        public static readonly string[] EnemyNames =
        {
            "Scout", "Tank", "Disruptor", "Dreadnought", "Copter", "Jet", "StealthDrone", "FlyingFortress"
        };

        private static GameObject Make(string name, Transform parent, Action<GameObject> setup, params Type[] components)
        {
            var go = new GameObject(name);
            // Deactivating before AddComponent holds back the components' Awake until the setup
            // below has filled their fields.
            go.SetActive(false);
            if (parent != null)
            {
                // Passing false keeps the object's local position and scale rather than its world
                // ones.
                go.transform.SetParent(parent, false);
            }
            foreach (Type type in components)
            {
                go.AddComponent(type);
            }
            setup?.Invoke(go);
            go.SetActive(true);
            return go;
        }

        private static GameObject Manager<T>(Action<T> setup = null) where T : Component
        {
            // The setup receives the component itself; "Player", for example, gets a Player
            // component.
            return Make(typeof(T).Name, null, go => setup?.Invoke(go.GetComponent<T>()), typeof(T));
        }

        private static void Child(string name, Transform parent)
        {
            // Plain UI child with a RectTransform; it wakes when the Canvas is activated.
            new GameObject(name, typeof(RectTransform)).transform.SetParent(parent, false);
        }

        private static void PrefabChild(string path, Transform parent, string rename = null)
        {
            // Instances are named with a "(Clone)" suffix unless renamed; "Loading Screen" is
            // given its bare name.
            GameObject instance = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(path), parent);
            if (rename != null)
            {
                instance.name = rename;
            }
        }

        public static void Build()
        {
            Make("World", null, null);
            Make("EventSystem", null, null, typeof(UnityEngine.EventSystems.EventSystem));
            Make("SteamManager", null, null, typeof(SteamManager));

            // The Canvas stays inactive until its children and UIManager are all in place, so they
            // wake together.
            var canvas = new GameObject("Canvas", typeof(RectTransform));
            canvas.SetActive(false);
            Child("In-Game", canvas.transform);
            Child("Menu", canvas.transform);
            PrefabChild("Prefabs/UI/Loading Screen", canvas.transform, "Loading Screen");
            PrefabChild("Prefabs/UI/Modal", canvas.transform);
            PrefabChild("Prefabs/UI/Building Info Panel", canvas.transform);
            Make("Tooltip Manager", canvas.transform, null, typeof(TooltipManager));
            canvas.AddComponent<UIManager>();
            canvas.SetActive(true);

            Manager<SoundEffectManager>();
            Manager<MusicManager>();
            Manager<EffectPool>();
            Manager<Player>();
            Manager<GameSpeedManager>();
            Manager<MapController>();
            Manager<DetailGenerator>();
            Manager<EnemyPathManager>();
            Manager<EnemySpawnManager>();
            Manager<ConstructionManager>();
            Manager<SelectionManager>();
            Manager<LeaderboardManager>();
            Manager<AchievementHandler>();
            Manager<PathVisualiser>();
            Manager<WavePreviewManager>(m => m.SpriteDefinitions = Array.ConvertAll(EnemyNames,
                n => new WavePreviewManager.WavePreviewSpriteDefinition
                {
                    Name = n,
                    PreviewImages = Array.ConvertAll(new[] { 0, 1, 2, 3, 4 }, level => Resources.Placeholder<Sprite>(n + " " + level))
                }));
            Make("CloudGenerator", null, go =>
            {
                var clouds = go.GetComponent<CloudGenerator>();
                // The cloud generator takes its noise source from a component on the same object.
                clouds.noiseGenerator = go.GetComponent<FastNoiseUnity>();
                clouds.CloudSpeed = 2f;
                clouds.XZNoise = 0.5f;
                clouds.YPosNoise = 4f;
                clouds.ScaleMultiplier = 12f;
                clouds.NoiseCutoff = 0.35f;
            }, typeof(FastNoiseUnity), typeof(CloudGenerator));
            Make("Main Camera", null, go =>
            {
                // The MainCamera tag lets Camera.main return this camera, which GameLoader reads.
                go.tag = "MainCamera";
                var camera = go.GetComponent<Camera>();
                camera.orthographic = true;
                var controller = go.GetComponent<CameraController>();
                controller.MoveAcceleration = 4f;
                controller.MoveSpeed = 120f;
                controller.VerticalMoveSpeedModifier = 1f;
                controller.ZoomSpeed = 8f;
                controller.MinOrtho = 40f;
                controller.MaxOrtho = 200f;
                controller.RotateSpeed = 4f;
                controller.InitialOffset = new Vector3(-300f, 400f, -300f);
                controller.InitialRotationOffset = 45f;
                controller.MaxBounds = 384f;
            }, typeof(Camera), typeof(CameraController));
            Manager<GameLoader>();
        }
    }
}
