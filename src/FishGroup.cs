/*
 * Makes a fish group swim around its spawn point, heading for random points at its starting height
 * up to 10 units away and picking a new one once within 0.75 of the current one.
 */
using Meldelin;
using UnityEngine;

namespace IslandDefence
{

  public class FishGroup : CBGGameObject
  {
    private const float MOVEMENT_RANGE = 10f;
    private const float MAX_DISTANCE_TO_DESTINATION = .75f;

    public float MoveSpeed;
    public float RotationSpeed;

    private Vector3 startPos;
    private Vector3 toPos;

    private void Start()
    {
      startPos = transform.position;

      GenerateNewDestination();
    }

    private void Update()
    {
      transform.forward = Vector3.Lerp(transform.forward, toPos - transform.position, Time.deltaTime * RotationSpeed);
      transform.position += (transform.forward * Time.deltaTime * MoveSpeed);

      if (Vector3.Distance(transform.position, toPos) <= MAX_DISTANCE_TO_DESTINATION)
      {
        GenerateNewDestination();
      }
    }

    private void GenerateNewDestination()
    {
      do
      {
        Vector3 random = startPos + Random.onUnitSphere * MOVEMENT_RANGE;
        // Replacing y with the start height flattens the sphere point into a horizontal offset;
        // redraws until it is at least 5 units from the fish.
        toPos.Set(random.x, startPos.y, random.z);
      }
      while (Vector3.Distance(toPos, transform.position) < 5f);
    }
  }

}
