/*
 * Keeps the static GameSpeed and Time.timeScale in step: the Normal Speed and Speed Up buttons
 * publish a GameSpeedChangedEvent, whose handler plays a cue and applies the speed, and game over
 * publishes normal speed.
 */
using System;
using UnityEngine;
using Meldelin;

namespace IslandDefence
{
  // Class to handle the multiple speed functionality of the game
  public class GameSpeedManager : CBGGameObject
  {
    public const int FAST_SPEED = 3;
    public const float PAUSED_SPEED = 0f;

    public static float GameSpeed { get; protected set; }

    private void Awake()
    {
      // GameSpeed is static, so each Awake resets it to 1; Time.timeScale is not changed here.
      GameSpeed = 1f;

      EventSystem.Subscribe<GameSpeedChangedEvent>(OnSpeedChangedEvent, this.gameObject);
      EventSystem.Subscribe<GameOverEvent>(OnGameOver, this.gameObject);
    }

    private void Update()
    {
      // Speed keys are ignored unless Player.IsPlaying.
      if(!Player.IsPlaying)
      {
        return;
      }

      if(Input.GetButtonDown("Normal Speed") && GameSpeed != 1f)
      {
        EventSystem.Publish(new GameSpeedChangedEvent(1f));
      }
      else if (Input.GetButtonDown("Speed Up") && GameSpeed != FAST_SPEED)
      {
        EventSystem.Publish(new GameSpeedChangedEvent(FAST_SPEED));
      }
    }

    private static void OnSpeedChangedEvent(GameSpeedChangedEvent e)
    {
      // The cue depends on old and new speed: to 0 plays Pause, 0 to 1 Unpause, 3 to 1
      // SpeedNormal, and any speed to 3 SpeedUp, e.g. 0 to 3; an unchanged speed plays nothing but
      // is still applied below.
      if (!Mathf.Approximately(e.Speed, GameSpeed))
      {
        if(e.Speed == PAUSED_SPEED)
        {
          SoundEffectManager.PlaySound(SoundEffectName.Pause, Vector3.zero, forceCreate: true);
        }
        else if(GameSpeed == PAUSED_SPEED && e.Speed == 1f)
        {
          SoundEffectManager.PlaySound(SoundEffectName.Unpause, Vector3.zero, forceCreate: true);
        }
        else if(GameSpeed == FAST_SPEED && e.Speed == 1f)
        {
          SoundEffectManager.PlaySound(SoundEffectName.SpeedNormal, Vector3.zero, forceCreate: true);
        }
        else if(e.Speed == FAST_SPEED)
        {
          SoundEffectManager.PlaySound(SoundEffectName.SpeedUp, Vector3.zero, forceCreate: true);
        }
      }

      ChangeSpeed(e.Speed);
    }

    private static void OnGameOver(GameOverEvent e)
    {
      EventSystem.Publish(new GameSpeedChangedEvent(1f));
    }

    private static void ChangeSpeed(float newSpeed)
    {
      GameSpeed               = newSpeed;
      Time.timeScale          = GameSpeed;
    }
  }

}
