/*
 * Shows what the current wave will send. At wave start it counts the wave's spawns per enemy type
 * and level, and fills a ground panel and an air panel with one reused icon per nonzero pair. Each
 * spawn event decrements the matching icon, and a panel hides once none of its shown icons has any
 * count left. Wave end, game over and clear events hide everything. After Initialise, LateUpdate
 * keeps both panels over their spawn points on screen.
 */
using System;
using System.Collections.Generic;
using Meldelin;
using UnityEngine;
using UnityEngine.UI;

namespace IslandDefence
{
	public class WavePreviewManager : LANBEVIAGameObject
	{
		/// <summary>
		/// Names must be unique, because Awake adds them with Dictionary.Add. They must also cover
		/// every render-order name a wave uses, or the lookup in SetupSpawnPreviews throws.
		/// </summary>
		public WavePreviewSpriteDefinition[] SpriteDefinitions;

		protected Dictionary<string, WavePreviewSpriteDefinition> spriteDefinitionsByEnemyName;

		protected static GameObject spritePreviewPrefab;

		protected static bool initialised = false;

		public static void Initialise ()
		{
			initialised = true;
		}

		private void Awake ()
		{
			spritePreviewPrefab = Resources.Load<GameObject> ("Prefabs/UI/Unit Spawn Preview");

			spriteDefinitionsByEnemyName = new Dictionary<string, WavePreviewSpriteDefinition> ();
			foreach (WavePreviewSpriteDefinition spd in SpriteDefinitions)
			{
				spriteDefinitionsByEnemyName.Add (spd.Name, spd);
			}

			// The parents must exist before HideAllPreviews runs, because it deactivates both of
			// them without a null check.
			CreatePreviewParents ();
			HideAllPreviews ();

			EventSystem.Subscribe<WaveStartedEvent> (OnWaveStarted, this);
			EventSystem.Subscribe<WaveFinishedEvent> (OnWaveFinished, this);
			EventSystem.Subscribe<GameOverEvent> (OnGameOver, this);
			EventSystem.Subscribe<ClearEverythingEvent> (OnClearAll, this);

			EventSystem.Subscribe<SpawnEnemyEvent> (OnEnemySpawned, this);
		}

		private void LateUpdate ()
		{
			// Until Initialise is called the panels are not repositioned, so LateUpdate never
			// touches paths before they exist; nor on a map without a complete route.
			if (!initialised || EnemyPathManager.SelectedGroundPath == null)
			{
				return;
			}

			// Moves the instantiated root rather than the icon parent, so the icons keep their
			// layout inside it. The anchor is the first corner of the selected ground path, raised
			// by PREVIEW_PANEL_OFFSET.
			groundSpriteParent.parent.position = Camera.main.WorldToScreenPoint (EnemyPathManager.SelectedGroundPath.corners [0] + PREVIEW_PANEL_OFFSET);
			airSpriteParent.parent.position = Camera.main.WorldToScreenPoint (EnemyPathManager.AirSpawnStart + PREVIEW_PANEL_OFFSET);
		}

		protected static readonly Vector3 PREVIEW_PANEL_OFFSET = new Vector3 (0f, 9f, 0f);

		//Ground units are rendered in order of size
		protected static readonly string[] GROUND_UNIT_RENDER_ORDER = new string[] { "Scout", "Tank", "Disruptor", "Dreadnought" };
		/// <summary>
		/// Each list sets the icon order in its panel. Every entry must name a
		/// SpawnDefinition.EnemyName member, since SetupSpawnPreviews parses it, and OnEnemySpawned
		/// treats any name missing from the ground list as air.
		/// </summary>
		protected static readonly string[] AIR_UNIT_RENDER_ORDER = new string[] { "Jet", "Copter", "StealthDrone", "FlyingFortress" };

		#region Preview management

		#region Preview Icons

		protected const float 
			PREVIEW_ICON_PADDING = 5f,
			PREVIEW_ICON_SIZE = 50f;

		protected const int MAX_ICONS_PER_ROW = 3;

		/// <summary>
		/// Icons are kept between waves and reused by index. A list only grows, and hidden icons
		/// may keep old counts.
		/// </summary>
		protected List<WavePreviewIcon> groundPreviewIcons;
		protected List<WavePreviewIcon> airPreviewIcons;

		protected static RectTransform
			groundSpriteParent,
			airSpriteParent;

		protected static readonly Vector2 SPAWN_OFFSET = new Vector2 (-80f, 20f);

		private void CreatePreviewParents ()
		{
			GameObject groundGO = Instantiate (Resources.Load<GameObject> ("Prefabs/UI/Sprite Preview Parent"));
			groundGO.transform.SetParent (UIManager.IN_GAME_PARENT);
			groundSpriteParent = groundGO.transform.GetChild (0).GetComponent<RectTransform> ();

			GameObject airGO = Instantiate (Resources.Load<GameObject> ("Prefabs/UI/Sprite Preview Parent"));
			airGO.transform.SetParent (UIManager.IN_GAME_PARENT);
			airSpriteParent = airGO.transform.GetChild (0).GetComponent<RectTransform> ();
		}

		private void OnWaveStarted (WaveStartedEvent e)
		{
			SetupSpawnPreviews ();
		}

		private void OnWaveFinished (WaveFinishedEvent e)
		{
			HideAllPreviews ();
		}

		private void OnGameOver (GameOverEvent e)
		{
			HideAllPreviews ();
		}

		private void OnClearAll (ClearEverythingEvent e)
		{
			HideAllPreviews ();
		}

		#region Preview counting

		//Keep track of previews as they are spawned, so they can be hidden once all have spawned
		private void OnEnemySpawned (SpawnEnemyEvent e)
		{
			// The panel is hidden only if, after the decrement, no icon in it is both active and
			// above zero.
			bool allHidden = true;
			List<WavePreviewIcon> previewIcons = null;
			Transform parent = null;

			if (Array.Find (GROUND_UNIT_RENDER_ORDER, s => s == e.EnemyName) != null)
			{
				previewIcons = groundPreviewIcons;
				parent = groundSpriteParent;
			}
			else
			{
				previewIcons = airPreviewIcons;
				parent = airSpriteParent;
			}

			foreach (WavePreviewIcon icon in previewIcons)
			{
				if (icon.EnemyName == e.EnemyName && icon.Level == e.Level)
				{
					// Clamping keeps the count from going below zero when more enemies spawn than
					// were previewed. Example: an icon showing 2 level-1 Tanks drops to 1, then to
					// 0 on the second spawn, and the Count setter hides it.
					icon.Count = Mathf.Clamp (icon.Count - 1, 0, 1000);
				}

				// Inactive, previously used icons may keep a count from a wave cut short, so only
				// icons shown for this wave can block hiding the panel.
				if (allHidden && icon.Count != 0 && icon.gameObject.activeSelf)
				{
					allHidden = false;
				}
			}

			if (allHidden)
			{
				// Only the panel of the spawned enemy's group is hidden; the other panel stays as
				// it was.
				parent.gameObject.SetActive (false);
			}
		}

		#endregion Preview counting

		/// <summary>
		/// Levels is indexed by spawn level, so a spawn definition with a level outside 0 to 5
		/// throws.
		/// </summary>
		public class SpawnCounter
		{
			//Init with 6 empties for 6 levels
			public int[] Levels = new int[6];
		}

		#endregion Preview Icons

		#region Preview setup

		private void SetupSpawnPreviews ()
		{
			//Only create the icon lists on first use
			if (groundPreviewIcons == null)
			{
				groundPreviewIcons = new List<WavePreviewIcon> ();
			}
			if (airPreviewIcons == null)
			{
				airPreviewIcons = new List<WavePreviewIcon> ();
			}

			WaveDefinition currentWave = EnemySpawnManager.CurrentWave;
			// Ground and air spawns share one dictionary keyed by enemy name. Example: ground
			// spawns Tank 0, Tank 0 and Tank 2 give Levels[0] = 2 and Levels[2] = 1, which become
			// two Tank icons with counts 2 and 1.
			Dictionary<SpawnDefinition.EnemyName, SpawnCounter> spawnCountersByName = new Dictionary<SpawnDefinition.EnemyName, SpawnCounter> ();
			foreach (SpawnDefinition def in currentWave.GroundSpawns)
			{
				if (!spawnCountersByName.ContainsKey (def.Name))
				{
					spawnCountersByName.Add (def.Name, new SpawnCounter ());
				}

				++spawnCountersByName [def.Name].Levels [def.Level];
			}
			foreach (SpawnDefinition def in currentWave.AirSpawns)
			{
				if (!spawnCountersByName.ContainsKey (def.Name))
				{
					spawnCountersByName.Add (def.Name, new SpawnCounter ());
				}

				++spawnCountersByName [def.Name].Levels [def.Level];
			}

			int groundSpawnCount = 0;
			foreach (string name in GROUND_UNIT_RENDER_ORDER)
			{
				SpawnDefinition.EnemyName enemyName = (SpawnDefinition.EnemyName) Enum.Parse (typeof (SpawnDefinition.EnemyName), name);
				if (!spawnCountersByName.ContainsKey (enemyName))
				{
					continue;
				}

				SpawnCounter spawnCounter = spawnCountersByName [enemyName];
				WavePreviewSpriteDefinition spriteDef = spriteDefinitionsByEnemyName [name];

				for (int level = 0; level < spawnCounter.Levels.Length; ++level)
				{
					if (spawnCounter.Levels [level] == 0)
					{
						continue;
					}

					// groundSpawnCount is the next free slot. Icons are therefore taken from the
					// list in render order, and GetSpawnIcon only creates the one just past the
					// end of the list.
					WavePreviewIcon icon = GetSpawnIcon (groundSpawnCount, true);
					icon.ConfigureWithSpriteDefinition (spriteDef, spawnCounter.Levels [level], level, name);
					// This is needed because the Count setter only deactivates an icon and never
					// reactivates it.
					icon.gameObject.SetActive (true);

					++groundSpawnCount;
				}

			}

			int airSpawnCount = 0;
			foreach (string name in AIR_UNIT_RENDER_ORDER)
			{
				SpawnDefinition.EnemyName enemyName = (SpawnDefinition.EnemyName) Enum.Parse (typeof (SpawnDefinition.EnemyName), name);
				if (!spawnCountersByName.ContainsKey (enemyName))
				{
					continue;
				}

				SpawnCounter spawnCounter = spawnCountersByName [enemyName];
				WavePreviewSpriteDefinition spriteDef = spriteDefinitionsByEnemyName [name];

				for (int level = 0; level < spawnCounter.Levels.Length; ++level)
				{
					if (spawnCounter.Levels [level] == 0)
					{
						continue;
					}

					WavePreviewIcon icon = GetSpawnIcon (airSpawnCount, false);
					icon.ConfigureWithSpriteDefinition (spriteDef, spawnCounter.Levels [level], level, name);
					icon.gameObject.SetActive (true);

					++airSpawnCount;
				}
			}

			if (groundSpawnCount > 0)
			{
				groundSpriteParent.gameObject.SetActive (true);
			}
			if (airSpawnCount > 0)
			{
				airSpriteParent.gameObject.SetActive (true);
			}
		}

		#endregion Preview setup

		/// <summary>
		/// The icon lists are still null before the first wave, but the parents always exist after
		/// Awake.
		/// </summary>
		private void HideAllPreviews ()
		{
			if (groundPreviewIcons != null)
			{
				foreach (WavePreviewIcon icon in groundPreviewIcons)
				{
					icon.gameObject.SetActive (false);
				}
			}
			groundSpriteParent.gameObject.SetActive (false);

			if (airPreviewIcons != null)
			{
				foreach (WavePreviewIcon icon in airPreviewIcons)
				{
					icon.gameObject.SetActive (false);
				}
			}
			airSpriteParent.gameObject.SetActive (false);
		}

		/// <summary>
		/// Returns the existing icon at index if there is one. Otherwise it instantiates the
		/// prefab, appends it to the list and parents it under the matching panel.
		/// </summary>
		private WavePreviewIcon GetSpawnIcon (int index, bool isGround)
		{
			if (isGround && groundPreviewIcons.Count > index)
			{
				return groundPreviewIcons [index];
			}
			else if (!isGround && airPreviewIcons.Count > index)
			{
				return airPreviewIcons [index];
			}

			WavePreviewIcon wavePreview = Instantiate (spritePreviewPrefab).GetComponent<WavePreviewIcon> ();
			if (isGround)
			{
				groundPreviewIcons.Add (wavePreview);
				wavePreview.RectTransform.SetParent (groundSpriteParent);
			}
			else
			{
				airPreviewIcons.Add (wavePreview);
				wavePreview.RectTransform.SetParent (airSpriteParent);
			}

			return wavePreview;
		}

		#endregion Preview management

		#region Definitions

		[Serializable]
		public class WavePreviewSpriteDefinition
		{
			public string Name;

			/// <summary>
			/// Indexed directly by enemy level, so it needs an entry for every level a wave uses.
			/// </summary>
			public Sprite[] PreviewImages;
		}

		#endregion
	}
}
