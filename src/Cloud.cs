/*
 * Drifts a field of cloud pieces across a 384 by 384 area and recycles them. CloudGenerator fills
 * a 4-unit grid wherever noise reaches NoiseCutoff, then moves a shared parent along +x; every 4
 * units of travel it grows a new row in at x = 0 and shrinks out pieces at x 384 or beyond. Each
 * Cloud animates its own uniform scale, and UpdateScalingClouds moves finished pieces into
 * activeClouds (grown) or back into cloudPool, deactivated (shrunk). Pieces near the mouse cursor
 * also shrink out, and the cloud quality event can hide everything or switch to shadow-only
 * rendering.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Meldelin;

namespace IslandDefence
{

  /// <summary>
  /// Wraps one cloud piece: Scale is its full size, and the Start methods leave at most one of
  /// ScalingUp and ScalingDown set.
  /// </summary>
  public class Cloud
  {
    public const float SCALE_TIME_MODIFIER = 3f;

    public float Scale;
    public GameObject Target;
    public MeshRenderer MeshRenderer;
    public bool ScalingUp;
    public bool ScalingDown;

    protected float actualScale; // To avoid the scale ever loading in is 0 (bad for cloud shadows)

    public Cloud(GameObject cloud, float scale)
    {
      Target = cloud;
      MeshRenderer = Target.GetComponent<MeshRenderer>();
      Scale = scale;
      actualScale = scale;

      UpdateCloudScale();
    }

    /// <summary>
    /// Eases actualScale toward its goal by unscaledDeltaTime × 3 of the remaining gap per call, so
    /// scaling keeps running while Time.timeScale is 0; e.g. at 60 fps, growing from 0 toward 5
    /// reaches 0.25 after one frame.
    /// </summary>
    public void Update()
    {
      if (ScalingUp)
      {
        actualScale = Mathf.Lerp(actualScale, Scale, Time.unscaledDeltaTime * SCALE_TIME_MODIFIER);
        UpdateCloudScale();

        // Lerp only approaches Scale, so growing ends once within 0.05 of it rather than at exact
        // equality.
        if (Scale - actualScale <= 0.05f)
        {
          ScalingUp = false;
        }
      }
      else if (ScalingDown)
      {
        actualScale = Mathf.Lerp(actualScale, 0f, Time.unscaledDeltaTime * SCALE_TIME_MODIFIER);
        UpdateCloudScale();

        // Shrinking likewise stops at 0.1; UpdateScalingClouds then deactivates and pools the
        // piece.
        if (actualScale <= 0.1f)
        {
          ScalingDown = false;
        }
      }
    }

    /// <summary>
    /// Restarts from zero, so a pooled piece reused at a new size grows in from nothing instead of
    /// from its old size.
    /// </summary>
    public void StartScalingUp()
    {
      actualScale = 0f;
      ScalingUp = true;
      ScalingDown = false;
      UpdateCloudScale();
    }

    /// <summary>
    /// Restarts from full Scale even if the piece was part-way through growing.
    /// </summary>
    public void StartScalingDown()
    {
      actualScale = Scale;
      ScalingDown = true;
      ScalingUp = false;
      UpdateCloudScale();
    }

    protected void UpdateCloudScale()
    {
      Target.transform.localScale = (Vector3.one * actualScale);
    }
  }

  public class CloudGenerator : CBGGameObject
  {
    protected const float CLOUD_CAST_REMOVAL_RADIUS = 20f;
    protected const float CLOUD_HEIGHT = 60f;
    protected const int CLOUD_BOUNDS = 384;

    public float CloudSpeed;
    public float XZNoise;
    public float YPosNoise;
    public float ScaleMultiplier;

    protected bool shadowsOnly;
    /// <summary>
    /// World x the parent must reach before the next row is added and the far row faded; reset to 4
    /// past the parent's position each time it fires.
    /// </summary>
    protected float nextFadeCheckValue = 4f;

    [Space]
    public float NoiseCutoff;
    public FastNoiseUnity noiseGenerator;

    protected GameObject cloudPrefab;
    protected Transform cloudParent;

    /// <summary>
    /// As the shown code moves them, each Cloud sits in at most one of these: cloudPool holds
    /// inactive pieces, activeClouds fully grown ones, scalingClouds ones mid-animation.
    /// </summary>
    protected Queue<Cloud> cloudPool;
    protected HashSet<Cloud> activeClouds;
    protected List<Cloud> scalingClouds;

    protected FastNoise fastNoise;
    /// <summary>
    /// Maps each instantiated piece's GameObject to its Cloud so raycast hits can be traced back;
    /// entries stay while a piece is pooled.
    /// </summary>
    protected Dictionary<GameObject, Cloud> cloudLookup;
    protected int cloudLayerMask;
    RaycastHit cloudHitInfo;

    /// <summary>
    /// Setting this reapplies the shadow mode to the cloud renderers.
    /// </summary>
    protected bool ShadowsOnly
    {
      get
      {
        return shadowsOnly;
      }
      set
      {
        shadowsOnly = value;
        UpdateShadowRendering();
      }
    }

    private void Awake()
    {
      cloudParent = new GameObject("Cloud Parent").transform;
      cloudParent.SetParent(this.transform);

      cloudPrefab = Resources.Load("Prefabs/Flora Fauna/Cloud Piece") as GameObject;
      fastNoise = noiseGenerator.fastNoise;
      fastNoise.SetSeed(Random.Range(0, 256000));
      cloudLayerMask = Utilities.GetCollisionMask("Cloud");

      activeClouds = new HashSet<Cloud>();
      scalingClouds = new List<Cloud>();
      cloudPool = new Queue<Cloud>();
      cloudLookup = new Dictionary<GameObject, Cloud>();

      GenerateInitialClouds();

      EventSystem.Subscribe<CloudQualityChangedEvent>(OnCloudQualityChanged, this);
    }

    private void Update()
    {
      float moveDist = CloudSpeed * Time.deltaTime;
      // Every piece is a child of cloudParent, so moving the parent carries them all.
      cloudParent.position += (Vector3.right * moveDist);

      RaycastClouds();
      UpdateScalingClouds();

      if (cloudParent.position.x >= nextFadeCheckValue)
      {
        GenerateNewRow();
        FadeOutFurthestRow();
        nextFadeCheckValue = cloudParent.position.x + 4;
      }
    }

    private void UpdateScalingClouds()
    {
      List<int> scalingIndicesToRemove = null;
      int index = 0;
      // Finished clouds are only recorded here, because removing from scalingClouds while
      // enumerating it would throw.
      foreach (Cloud cloud in scalingClouds)
      {
        if (cloud.ScalingUp || cloud.ScalingDown)
        {
          bool wasScalingUp = cloud.ScalingUp;
          cloud.Update();

          if (!cloud.ScalingDown && !cloud.ScalingUp)
          {
            if (scalingIndicesToRemove == null)
            {
              scalingIndicesToRemove = new List<int>();
            }

            scalingIndicesToRemove.Add(index);

            // A piece that finished growing becomes active and so can later be faded; one that
            // finished shrinking is hidden and pooled for CreateCloud.
            if (wasScalingUp)
            {
              activeClouds.Add(cloud);
            }
            else
            {
              cloud.Target.SetActive(false);
              cloudPool.Enqueue(cloud);
            }
          }
        }

        index++;
      }

      if (scalingIndicesToRemove != null)
      {
        scalingIndicesToRemove.Reverse(); // Start from the back to avoid shifting elements after removal

        foreach (int indexToRemove in scalingIndicesToRemove)
        {
          scalingClouds.RemoveAt(indexToRemove);
        }
      }
    }

    private void OnCloudQualityChanged(CloudQualityChangedEvent e)
    {
      // Off hides the parent and disables this component so Update stops; it returns before
      // touching ShadowsOnly, so the previous shadow mode stays.
      if (e.QualityLevel == Graphy.VisualQuality.Off)
      {
        cloudParent.gameObject.SetActive(false);
        this.enabled = false;
        return;
      }
      else
      {
        cloudParent.gameObject.SetActive(true);
        this.enabled = true;
      }

      ShadowsOnly = e.QualityLevel == Graphy.VisualQuality.Low;
    }

    /// <summary>
    /// Runs from Awake while the pool is empty, so every piece here is a new instance created at
    /// full size with no grow-in.
    /// </summary>
    protected void GenerateInitialClouds()
    {
      for (int x = 0; x < CLOUD_BOUNDS; x += 4)
      {
        for (int z = 0; z < CLOUD_BOUNDS; z += 4)
        {
          float noise = fastNoise.GetNoise(x, z);

          if (noise < NoiseCutoff)
          {
            continue; // Only spawn clouds where the noise hits our threshold
          }

          Cloud cloud = CreateCloud(x, z, noise);
          activeClouds.Add(cloud);
        }
      }
    }

    protected void GenerateNewRow()
    {
      // A piece spawned at world x = 0 sits at local x = -parent.x, so sampling noise there
      // continues the field the initial grid used; e.g. after 8 units of travel the row reads
      // noise column -8.
      int x = ((int)cloudParent.position.x) * -1;

      for (int z = 0; z < CLOUD_BOUNDS; z += 4)
      {
        float noise = fastNoise.GetNoise(x, z);

        if (noise < NoiseCutoff)
        {
          continue; // Only spawn clouds where the noise hits our threshold
        }

        // Placed at world x = 0 plus jitter and grown in through scalingClouds rather than added
        // straight to activeClouds.
        Cloud cloud = CreateCloud(0, z, noise);
        scalingClouds.Add(cloud);
        cloud.StartScalingUp();
      }
    }

    protected void FadeOutFurthestRow()
    {
      List<Cloud> removableClouds = new List<Cloud>();

      foreach (Cloud cloud in activeClouds)
      {
        // World x grows as the parent moves, so this catches pieces that have drifted to 384 or
        // past.
        if (cloud.Target.transform.position.x >= CLOUD_BOUNDS)
        {
          cloud.StartScalingDown();
          removableClouds.Add(cloud);
          scalingClouds.Add(cloud);
        }
      }

      // Separate loop to avoid editing the collection manually
      foreach (Cloud cloud in removableClouds)
      {
        activeClouds.Remove(cloud);
      }
    }

    private Cloud CreateCloud(float x, float z, float noise)
    {
      Cloud cloud = null;
      // Noise just above the cutoff gives smaller clouds: the excess times 22 is clamped to 0.6–1,
      // e.g. 0.02 above gives 0.44, raised to 0.6, and 0.05 above gives 1.1, capped at 1.
      float scaleMod = Mathf.Clamp((noise - NoiseCutoff) * 22f, .6f, 1f);

      if (cloudPool.Count > 0)
      {
        cloud = cloudPool.Dequeue();
        cloud.Target.SetActive(true);
        cloud.Scale = (4 + (Random.value * ScaleMultiplier)) * scaleMod;
      }
      else
      {
        GameObject cloudObj = Instantiate(cloudPrefab, cloudParent);
        cloud = new Cloud(cloudObj, (4 + (Random.value * ScaleMultiplier)) * scaleMod);
        // Only new instances are registered; reused pieces keep their entry.
        cloudLookup.Add(cloudObj, cloud);
      }

      // Jitter is added only in +x and +z, up to XZNoise, while height varies by up to YPosNoise
      // either side of 60.
      cloud.Target.transform.position = new Vector3(x + (Random.value * XZNoise), CLOUD_HEIGHT + Random.Range(-YPosNoise, YPosNoise), z + (Random.value * XZNoise));
      cloud.MeshRenderer.shadowCastingMode = shadowsOnly ? UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly : UnityEngine.Rendering.ShadowCastingMode.On;
      return cloud;
    }

    private void RaycastClouds()
    {
      // In shadow-only mode the pieces themselves are not drawn, so clearing them under the cursor
      // is skipped.
      if (shadowsOnly)
      {
        return;
      }

      if (Utilities.RaycastMousePosition(out cloudHitInfo, cloudLayerMask))
      {
        Collider[] colliders = Physics.OverlapSphere(cloudHitInfo.point, CLOUD_CAST_REMOVAL_RADIUS, cloudLayerMask);
        foreach (Collider collider in colliders)
        {
          // Other objects on the cloud layer have no entry and are ignored.
          if (!cloudLookup.ContainsKey(collider.gameObject))
          {
            continue;
          }

          Cloud cloud = cloudLookup[collider.gameObject];

          // Pieces already shrinking are left alone so their animation does not restart at full
          // size.
          if (cloud != null && !cloud.ScalingDown)
          {
            cloud.StartScalingDown();
            // A cloud still growing in is in the scaling list already.
            if (!scalingClouds.Contains(cloud))
            {
              scalingClouds.Add(cloud);
            }
            activeClouds.Remove(cloud);
          }
        }
      }
    }

    private void UpdateShadowRendering()
    {
      // GetComponentsInChildren skips inactive objects by default, so pooled pieces are not
      // updated here; CreateCloud sets their mode again on reuse.
      MeshRenderer[] meshRenderers = cloudParent.GetComponentsInChildren<MeshRenderer>();
      foreach (MeshRenderer renderer in meshRenderers)
      {
        renderer.shadowCastingMode = shadowsOnly ? UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly : UnityEngine.Rendering.ShadowCastingMode.On;
      }
    }
  }

}
