/*
 * Keeps one queue of reusable effect objects for each effect kind, so effects are recycled instead
 * of created and destroyed every time. Awake must run before any CreateEffect call: it creates the
 * shared parent object, loads one prefab per kind into PrefabMap and gives every mapped kind an
 * empty queue. CreateEffect takes a queued object when that kind's queue has one, or else
 * instantiates the prefab under the shared parent, and then calls Reinitialise on its
 * PoolableEffect. Effects hand themselves back through ReturnToPool, which queues them under the
 * kind stored on the component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Meldelin;

namespace IslandDefence {
    public class EffectPool : LANBEVIAGameObject
    {
        public enum EffectName
        {
            None,
            EnemyExplodeSmall,
            EnemyExplodeLarge,
            GunShoot,
            MissileShoot,
            MortarShoot,
            FlakShoot,
            MortarHit,
            MissileHit,
            FlakHit,
            PlaceOnLand,
            PlaceOnWaterSmall,
            PlaceOnWaterLarge,
            GroundDespawn,
            AirDespawn,
            UpgradeTower
        }

        /// <summary>
        /// These fields are static, so every caller of the static methods shares them, and each
        /// EffectPool Awake replaces all three.
        /// </summary>
        static Dictionary<EffectName, GameObject> PrefabMap;
        static Dictionary<EffectName, Queue<GameObject>> pooledEffects;
        static Transform effectParent;

        void Awake()
        {
            effectParent = new GameObject("Effects").transform;
            CreatePrefabMap();
            CreateEffectPool();
        }

        void CreatePrefabMap()
        {
            PrefabMap = new Dictionary<EffectName, GameObject>()
            {
                { EffectName.EnemyExplodeSmall,   Resources.Load<GameObject>("Prefabs/Effects/Enemy Death") },
                { EffectName.EnemyExplodeLarge,   Resources.Load<GameObject>("Prefabs/Effects/Big Enemy Death") },
                { EffectName.GunShoot,     Resources.Load<GameObject>("Prefabs/Effects/Gun Bullet Flash") },
                { EffectName.MissileShoot, Resources.Load<GameObject>("Prefabs/Effects/Rocket Flash") },
                { EffectName.MortarShoot,  Resources.Load<GameObject>("Prefabs/Effects/Fireball Flash") },
                { EffectName.FlakShoot,    Resources.Load<GameObject>("Prefabs/Effects/Flak Attack") },
                { EffectName.MortarHit,    Resources.Load<GameObject>("Prefabs/Ammo/Fireball Hit") },
                { EffectName.MissileHit,   Resources.Load<GameObject>("Prefabs/Ammo/Rocket Explosion") },
                { EffectName.FlakHit,      Resources.Load<GameObject>("Prefabs/Effects/Flak Hit") },
                { EffectName.PlaceOnLand,  Resources.Load<GameObject>("Prefabs/Effects/Place Effect") },
                { EffectName.PlaceOnWaterSmall,  Resources.Load<GameObject>("Prefabs/Effects/Water Place Effect Small") },
                { EffectName.PlaceOnWaterLarge,  Resources.Load<GameObject>("Prefabs/Effects/Water Place Effect") },
                { EffectName.GroundDespawn,  Resources.Load<GameObject>("Prefabs/Effects/Ground Despawn Effect") },
                { EffectName.AirDespawn,  Resources.Load<GameObject>("Prefabs/Effects/Air Despawn Effect") },
                { EffectName.UpgradeTower,  Resources.Load<GameObject>("Prefabs/Effects/Upgrade Effect") },
            };
        }

        void CreateEffectPool()
        {
            pooledEffects = new Dictionary<EffectName, Queue<GameObject>>();

            // The queues are built from the PrefabMap keys, so every kind that has a prefab also
            // has a queue, and the lookups in CreateEffect and ReturnToPool find one.
            foreach (EffectName effect in PrefabMap.Keys)
            {
                if (effect != EffectName.None) {
                    pooledEffects.Add(effect, new Queue<GameObject>());
                }
            }
        }

        public static GameObject CreateEffect(EffectName effectName)
        {
            // None is the no-effect value, so callers get null back and must check for it.
            if (effectName == EffectName.None)
                return null;

            GameObject newEffect=  null;
            // Reuse comes first, and a new instance is made only while every earlier instance of
            // this kind is still in play. Example: three explosions at once with an empty queue
            // create three instances, and later requests reuse them once they come back.
            if (pooledEffects[effectName].Count > 0)
                newEffect = pooledEffects[effectName].Dequeue();
            else
                newEffect = Instantiate(PrefabMap[effectName], effectParent);

            // The prefab must carry a PoolableEffect, whose Reinitialise reactivates and restarts
            // an object that was deactivated on return.
            newEffect.GetComponent<PoolableEffect>().Reinitialise();

            return newEffect;
        }

        public static void ReturnToPool(IslandDefence.PoolableEffect effect)
        {
            // The queue is chosen by the EffectName field on the component, so that field must
            // match the kind the object was made for, or it is later handed out as that other
            // kind.
            pooledEffects[effect.EffectName].Enqueue(effect.gameObject);
        }
    }
}
