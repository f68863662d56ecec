/*
 * Shows one enemy type and level in a wave preview, with a sprite chosen by level and a remaining
 * count that hides the icon at zero or below.
 */
using Meldelin;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IslandDefence
{
	public class WavePreviewIcon : CBGUIComponent
	{
		public TextMeshProUGUI AmountText;
		public Image           PreviewSprite;

		protected int count;

		public int Count
		{
			get
			{
				return count;
			}
			set
			{
				count = value;
				AmountText.text = value.ToString ();

				if (count <= 0)
				{
					gameObject.SetActive (false);
				}
			}
		}

		public string EnemyName;
		public int    Level;

		public void ConfigureWithSpriteDefinition (WavePreviewManager.WavePreviewSpriteDefinition spriteDefinition, int amount, int level, string enemyName)
		{
			Count = amount;

			// Level is used as a direct index, so PreviewImages must reach it.
			PreviewSprite.sprite = spriteDefinition.PreviewImages [level];

			EnemyName = enemyName;
			Level = level;
		}
	}
}
