/*
 * Loads the sound effect clips from Resources in Awake, keyed by SoundEffectName, and hands them
 * out in two ways. One-shot sounds use a queue of pooled OneShotSoundEffect players, filled with
 * MAX_SOUND_CLIPS at start and refilled through ReturnToPool. Looping sounds each get a fresh,
 * unpooled AudioSource from CreateLoopAudioSource. Both kinds route to the mixer's sound effect
 * group, whose volume follows SoundEffectVolumeChangedEvent. The dictionary, pool and mixer group
 * are static and are set only in Awake, so the static play methods depend on an instance having
 * woken first.
 */
using Meldelin;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace IslandDefence
{
	public class SoundEffectManager : LANBEVIAGameObject
	{
		/// <summary>
		/// Number of players built up front by InitialisePool.
		/// </summary>
		private const int MAX_SOUND_CLIPS = 48;
		/// <summary>
		/// Shared by one-shot and looped sources: full volume within 20 units, fading out towards
		/// 225 units.
		/// </summary>
		private const float MIN_ROLLOFF_DISTANCE = 20f;
		private const float MAX_ROLLOFF_DISTANCE = 225f;

		/// <summary>
		/// List order only sets load order, since lookups go by identifier. Two entries may share a
		/// path, as PauseGameplay and Unpause do, but no two may share an identifier, because
		/// Dictionary.Add throws on a duplicate key.
		/// </summary>
		private static readonly List<SoundAssetDefinition> assetDefinitions = new List<SoundAssetDefinition>()
		{
			new SoundAssetDefinition("Sound/Sound Effects/TowerSelection_cancel", SoundEffectName.CancelSelection, true, 1f),
			new SoundAssetDefinition("Sound/Sound Effects/Ambience_ocean_LOOP", SoundEffectName.OceanAmbience, true, 1f),
			new SoundAssetDefinition("Sound/Sound Effects/EnemyExplosion_small", SoundEffectName.EnemyDestroyedSmall, true, 0.6f),
			new SoundAssetDefinition("Sound/Sound Effects/EnemyExplosion_medium", SoundEffectName.EnemyDestroyedMedium, true, 0.6f),
			new SoundAssetDefinition("Sound/Sound Effects/EnemyExplosion_massive", SoundEffectName.EnemyDestroyedLarge, true, 0.75f),
			new SoundAssetDefinition("Sound/Sound Effects/EnemyLeavesMap_big", SoundEffectName.EnemyExitLarge, true, 1f),
			new SoundAssetDefinition("Sound/Sound Effects/EnemyLeavesMap_small", SoundEffectName.EnemyExitStandard, true, 1f),
			new SoundAssetDefinition("Sound/Sound Effects/GunTurret_shooting_01", SoundEffectName.GunTurretShoot1, true, 0.4f),
			new SoundAssetDefinition("Sound/Sound Effects/GunTurret_shooting_02", SoundEffectName.GunTurretShoot2, true, 0.4f),
			new SoundAssetDefinition("Sound/Sound Effects/GunTurret_shooting_03", SoundEffectName.GunTurretShoot3, true, 0.4f),
			new SoundAssetDefinition("Sound/Sound Effects/Flak_shooting", SoundEffectName.FlakShot, true, 0.5f),
			new SoundAssetDefinition("Sound/Sound Effects/HoverTower", SoundEffectName.HoverTower, true, 0.5f),
			new SoundAssetDefinition("Sound/Sound Effects/Laser_ConstantShooting_LOOP", SoundEffectName.LaserShoot, true, 0.6f),
			new SoundAssetDefinition("Sound/Sound Effects/MiningLaser_mining_LOOP", SoundEffectName.MiningLaserLoop, true, 0.25f),
			new SoundAssetDefinition("Sound/Sound Effects/MiningLaser_motors", SoundEffectName.MiningLaserServo, true, 0.35f),
			new SoundAssetDefinition("Sound/Sound Effects/MissileTurret_shooting", SoundEffectName.MissileTurretShoot, true, 0.5f),
			new SoundAssetDefinition("Sound/Sound Effects/Missile_travelling_LOOP", SoundEffectName.MissileTravelLoop, true, 0.5f),
			new SoundAssetDefinition("Sound/Sound Effects/MissileHit", SoundEffectName.MissileHit, true, 0.5f),
			new SoundAssetDefinition("Sound/Sound Effects/MortarTurret_shooting", SoundEffectName.MortarFire, true, 0.5f),
			new SoundAssetDefinition("Sound/Sound Effects/MortarHit", SoundEffectName.MortarHit, true, 0.5f),
			new SoundAssetDefinition("Sound/Sound Effects/Pause", SoundEffectName.Pause, true, 1f),
			new SoundAssetDefinition("Sound/Sound Effects/Pause_gameplay", SoundEffectName.PauseGameplay, true, 1f),
			new SoundAssetDefinition("Sound/Sound Effects/PlaceOnWater_big", SoundEffectName.PlaceOnWaterBig, true, 1f),
			new SoundAssetDefinition("Sound/Sound Effects/PlaceOnWater_small", SoundEffectName.PlaceOnWaterSmall, true, 1f),
			new SoundAssetDefinition("Sound/Sound Effects/PlaceTower", SoundEffectName.PlaceTower, true, 1f),
			new SoundAssetDefinition("Sound/Sound Effects/SelectTowerToBuy", SoundEffectName.SelectTowerToBuy, true, 1f),
			new SoundAssetDefinition("Sound/Sound Effects/SelectTowerToBuy_unavailable", SoundEffectName.SelectTowerToBuyUnavailable, true, 1f),
			new SoundAssetDefinition("Sound/Sound Effects/SellTower", SoundEffectName.SellTower, true, 1f),
			new SoundAssetDefinition("Sound/Sound Effects/SpeedUp", SoundEffectName.SpeedUp, true, 0.6f),
			new SoundAssetDefinition("Sound/Sound Effects/SpeedNormal", SoundEffectName.SpeedNormal, true, 0.5f),
			new SoundAssetDefinition("Sound/Sound Effects/TemporalTower_hum_LOOP", SoundEffectName.TemporalHum, true, 0.3f),
			new SoundAssetDefinition("Sound/Sound Effects/TowerSelection", SoundEffectName.SelectTower, true, 1f),
			new SoundAssetDefinition("Sound/Sound Effects/UI_ButtonBackPress", SoundEffectName.UIButtonBack, true, 1f),
			new SoundAssetDefinition("Sound/Sound Effects/UI_ButtonPress", SoundEffectName.UIButtonPress, true, 1f),
			new SoundAssetDefinition("Sound/Sound Effects/UI_SliderMove", SoundEffectName.UISliderMove, true, 1f),
			new SoundAssetDefinition("Sound/Sound Effects/UI_StartButtonPress", SoundEffectName.UIButtonStart, true, 1f),
			new SoundAssetDefinition("Sound/Sound Effects/UI_ToggleDropdown_collapsing", SoundEffectName.UIDropdownCollapse, true, 1f),
			new SoundAssetDefinition("Sound/Sound Effects/UI_ToggleDropdown_expanding", SoundEffectName.UIDropdownExpand, true, 1f),
			new SoundAssetDefinition("Sound/Sound Effects/UpgradeTower", SoundEffectName.UpgradeTower, true, 1f),
			new SoundAssetDefinition("Sound/Sound Effects/TankSmallScout_hum_LOOP", SoundEffectName.ScoutHum, true, 0.175f),
			new SoundAssetDefinition("Sound/Sound Effects/TankMedium_hum_LOOP", SoundEffectName.TankHum, true, 0.2f),
			new SoundAssetDefinition("Sound/Sound Effects/TankLarge_hum_LOOP", SoundEffectName.DreadnoughtHum, true, 0.2f),
			new SoundAssetDefinition("Sound/Sound Effects/Jet_hum_LOOP", SoundEffectName.JetHum, true, 0.2f),
			new SoundAssetDefinition("Sound/Sound Effects/Helicopter_blades_LOOP", SoundEffectName.CopterHum, true, 0.2f),
			new SoundAssetDefinition("Sound/Sound Effects/FlyingFortress_hum_LOOP", SoundEffectName.FlyingFortressHum, true, 0.2f),
			new SoundAssetDefinition("Sound/Sound Effects/EnemySpawnOrb_hum_LOOP", SoundEffectName.SpawnOrbHum, true, 0.15f),
			new SoundAssetDefinition("Sound/Sound Effects/Pause_gameplay", SoundEffectName.Unpause, true, 0.4f)
		};

		/// <summary>
		/// Holds only the definitions whose clip loaded; looking up an identifier whose clip was
		/// missing throws KeyNotFoundException.
		/// </summary>
		private static Dictionary<SoundEffectName, SoundAssetDefinition> clipDictionary;
		private static AudioMixerGroup mixerGroup;

		private const float VOLUME_CHANGE_MOD = -50f;

		private static GameObject soundEffectParent;
		/// <summary>
		/// Holds idle players only; a player leaves the queue when handed out and is reused only
		/// after it comes back through ReturnToPool.
		/// </summary>
		private static Queue<OneShotSoundEffect> soundEffectPool;

		private void Awake()
		{
			// Assets must load before the pool is built, because each new player copies mixerGroup
			// onto its AudioSource.
			LoadInitialAssets();
			InitialisePool();
			EventSystem.Subscribe<SoundEffectVolumeChangedEvent>(OnSoundEffectVolumeChanged, this);
		}

		private void OnSoundEffectVolumeChanged(SoundEffectVolumeChangedEvent e)
		{
			// The inverted setting is scaled onto the exposed mixer parameter: a setting of 1
			// gives 0, 0 gives -50, and 0.5 gives (1 - 0.5) * -50 = -25.
			mixerGroup.audioMixer.SetFloat("SoundEffectVolume", (1.0f - e.Value) * VOLUME_CHANGE_MOD);
		}

		public static AudioClip GetClipForLoop(SoundEffectName effectIdentifier)
		{
			// Returns only the clip, so a caller playing it on its own source does not get the
			// definition's volume.
			return clipDictionary[effectIdentifier].Clip;
		}

		public static void PlaySound(SoundEffectName effectIdentifier, Vector3 target, bool is2d = true, float pitchVariance = 0.0f, bool scalePitch = false, bool forceCreate = false)
		{
			// Takes a pooled player, or creates a new one when the pool is empty or forceCreate is
			// set, so the number of players can grow past MAX_SOUND_CLIPS.
			OneShotSoundEffect effect = GetAudioSource(forceCreate);
			// The definition's volume is passed as the clip's level, and the 2D flag and pitch
			// options are forwarded to Play unchanged.
			effect.Play(clipDictionary[effectIdentifier].Clip, target, is2d, pitchVariance, scalePitch, clipDictionary[effectIdentifier].Volume);
		}

		public static void ReturnToPool(OneShotSoundEffect effect)
		{
			// The queue is first in, first out, so a returned player is handed out only after
			// those already waiting.
			soundEffectPool.Enqueue(effect);
		}

		public static AudioSource CreateLoopAudioSource(SoundEffectName effectName)
		{
			// Loop sources are neither pooled nor parented under the shared Sound Effects object;
			// the caller owns the returned source and its lifetime.
			AudioSource source = new GameObject("Looped Audio Source", typeof(AudioSource)).GetComponent<AudioSource>();

			source.clip = clipDictionary[effectName].Clip;
			source.loop = true;
			source.outputAudioMixerGroup = mixerGroup;
			source.playOnAwake = false;
			// Loops are always fully 3D with a linear fade, whereas one-shot players use
			// logarithmic rolloff and are set to 2D or 3D per call.
			source.rolloffMode = AudioRolloffMode.Linear;
			source.spread = 360f;
			source.spatialBlend = 1f;
			source.minDistance = MIN_ROLLOFF_DISTANCE;
			source.maxDistance = MAX_ROLLOFF_DISTANCE;
			source.dopplerLevel = 0f;
			source.volume = clipDictionary[effectName].Volume;

			source.gameObject.AddComponent<LoopedSound>();

			return source;
		}

		private static void LoadInitialAssets()
		{
			clipDictionary = new Dictionary<SoundEffectName, SoundAssetDefinition>();
			foreach (SoundAssetDefinition asset in assetDefinitions)
			{
				AudioClip clip = Resources.Load<AudioClip>(asset.ResourcePath);
				// A missing clip is logged and skipped rather than stopping the load, so the other
				// effects stay playable.
				if (clip == null)
				{
					Debug.LogError("Missing audio clip not found at " + asset.ResourcePath);
					continue;
				}
				asset.Clip = clip;
				clipDictionary.Add(asset.EffectIdentifier, asset);
			}

			// Takes the first group that matches the name; a missing mixer asset or group throws
			// here and stops the rest of Awake.
			mixerGroup = Resources.Load<AudioMixer>("Sound/Mixer").FindMatchingGroups("Sound Effects")[0];
		}

		private static void InitialisePool()
		{
			// Parent object that groups the pooled players in the scene hierarchy.
			soundEffectParent = new GameObject("Sound Effects");

			soundEffectPool = new Queue<OneShotSoundEffect>();
			List<OneShotSoundEffect> effects = new List<OneShotSoundEffect>();
			// Build the initial list of sounds
			for (int i = 0; i < MAX_SOUND_CLIPS; ++i)
			{
				effects.Add(GetAudioSource());
			}

			// Iterate after to ensure all items from initial creation are in the pool, e.g. if a request happened halfway through creation of the pool
			foreach (OneShotSoundEffect effect in effects)
			{
				soundEffectPool.Enqueue(effect);
			}
		}

		private static OneShotSoundEffect GetAudioSource(bool forceCreate = false)
		{
			// forceCreate skips idle players entirely; the new player is not queued here and only
			// joins the pool once it is returned.
			if (soundEffectPool.Count > 0 && !forceCreate)
			{
				return soundEffectPool.Dequeue();
			}

			// Each new player starts on the sound effect mixer group with the shared rolloff
			// distances and no Doppler shift.
			GameObject soundEffect = new GameObject("Sound Effect Instance", typeof(AudioSource), typeof(OneShotSoundEffect));
			soundEffect.transform.parent = soundEffectParent.transform;
			AudioSource source = soundEffect.GetComponent<AudioSource>();

			source.outputAudioMixerGroup = mixerGroup;
			source.playOnAwake = false;
			source.rolloffMode = AudioRolloffMode.Logarithmic;
			source.spread = 360f;
			source.minDistance = MIN_ROLLOFF_DISTANCE;
			source.maxDistance = MAX_ROLLOFF_DISTANCE;
			source.dopplerLevel = 0.0f;

			OneShotSoundEffect effect = soundEffect.GetComponent<OneShotSoundEffect>();
			// Every new player is handed out with the component disabled.
			effect.enabled = false;
			return effect;
		}
	}

    /// <summary>
    /// Pairs a Resources path with its effect identifier and volume; Clip is filled by
    /// LoadInitialAssets and stays null when loading fails.
    /// </summary>
    public class SoundAssetDefinition
    {
        public string ResourcePath;
        public SoundEffectName EffectIdentifier;
        // Whether the sound effect can only be played by one source at a time
        public bool Unique;
        // The clip loaded from resource path
        public AudioClip Clip;
		// The max volume of the clip
		public float Volume;

        public SoundAssetDefinition(string resourcePath, SoundEffectName effectIdentifier, bool unique, float volume)
        {
            ResourcePath = resourcePath;
            EffectIdentifier = effectIdentifier;
            Unique = unique;
            Volume = volume;
        }
    }
}
