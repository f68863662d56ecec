/*
 * Lets the player toggle path markers by clicking them. All instances share one mouse raycast per
 * frame: the first to run Update casts and records which marker was hit, the rest reuse that
 * result, and LateUpdate clears the flag for the next frame. A toggle swaps the material on every
 * child renderer.
 */
using Meldelin;
using UnityEngine;

namespace IslandDefence
{
	public class PathSelector : LANBEVIAGameObject
	{
		protected static Material SelectedMaterial;
		protected static Material UnselectedMaterial;
		protected static Material InactiveMaterial;

		protected static RaycastHit hitInfo;
		protected static PathSelector hitSelector;
		protected static bool castedThisFrame;

		protected Renderer[] renderers;

		public bool Selected
		{
			get;

			protected set;
		}

		private void Awake()
		{
			if (SelectedMaterial == null)
			{
				SelectedMaterial = Resources.Load<Material>("Materials/Path Selector Chosen");
				UnselectedMaterial = Resources.Load<Material>("Materials/Path Selector Not Chosen");
				InactiveMaterial = Resources.Load<Material>("Materials/Path Inactive");
			}

			renderers = GetComponentsInChildren<Renderer>();
		}

		private void Update()
		{
			// Multiple selectors might be along the entry path, tag them on the one closest
			if (!castedThisFrame)
			{
				Utilities.RaycastMousePosition(out hitInfo);
				castedThisFrame = true;

				if (hitInfo.collider != null)
				{
					hitSelector = hitInfo.collider.GetComponent<PathSelector>();
				}
				else
				{
					hitSelector = null;
				}
			}

			if (hitSelector != null && hitSelector == this && Input.GetButtonDown("Select"))
			{
				ToggleSelected();
			}
		}

		private void LateUpdate()
		{
			// LateUpdate runs after every Update in the frame, so the first Update of the next
			// frame casts again.
			castedThisFrame = false;
		}

		private void ToggleSelected()
		{
			// Dont allow clicks when some are selected
			if (EnemyPathManager.CanStartGame && !Selected)
			{
				return;
			}

			// Once CanStartGame is true, an unselected marker ignores clicks, but a selected one
			// can still be deselected.
			Selected = !Selected;
			Material material = Selected ? SelectedMaterial : UnselectedMaterial;
			
			foreach (Renderer rend in renderers)
			{
				rend.material = material;
			}
		}
	}
}
