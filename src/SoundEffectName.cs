/*
 * Numbered names of the game's sound effects. Each value is written out explicitly. Unity stores
 * serialized enum fields such as Weapon.FireSounds by number, so renumbering an entry would
 * silently swap sounds already assigned in the inspector. New names should take fresh numbers.
 */
using UnityEngine;

namespace IslandDefence
{
    public enum SoundEffectName
    {
        /// <summary>
        /// Zero is the default for any unset field of this type.
        /// </summary>
        None = 0,
        CancelSelection = 1,
        EnemyDestroyedSmall = 2,
        EnemyDestroyedMedium = 3,
        EnemyDestroyedLarge = 4,
        EnemyExitLarge = 5,
        EnemyExitStandard = 6,
        GunTurretShoot1 = 7,
        GunTurretShoot2 = 8,
        GunTurretShoot3 = 9,
        FlakShot = 10,
        HoverTower = 11,
        LaserShoot = 12,
        MiningLaserLoop = 13,
        MiningLaserServo = 14,
        MissileHit = 15,
        MissileTurretShoot = 16,
        MissileTravelLoop = 17,
        MortarFire = 18,
        MortarHit = 19,
        Pause = 20,
        PauseGameplay = 21,
        PlaceOnWaterBig = 22,
        PlaceOnWaterSmall = 23,
        PlaceTower = 24,
        OceanAmbience = 25,
        SelectTower = 26,
        SelectTowerToBuy = 27,
        SelectTowerToBuyUnavailable = 28,
        SellTower = 29,
        SpeedUp = 30,
        SpeedNormal = 31,
        TemporalHum = 32,
        UIButtonBack = 33,
        UIButtonPress = 34,
        UIDropdownCollapse = 35,
        UIDropdownExpand = 36,
        UISliderMove = 37,
        UIButtonStart = 38,
        UpgradeTower = 39,
        ScoutHum = 40,
        TankHum = 41,
        DreadnoughtHum = 42,
        JetHum = 43,
        CopterHum = 44,
        FlyingFortressHum = 45,
        SpawnOrbHum = 46,
        Unpause = 47
    }
}
