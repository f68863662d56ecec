/*
 * Bit flags for water rendering: Simple is zero, which means neither flag is set.
 */
namespace LPWAsset
{
	using UnityEngine;
	using UnityEngine.AI;

	[System.Flags]
	public enum WaterMode 
	{ 
		Simple=0,
		Reflective=1,
		Refractive=2
	};
}
