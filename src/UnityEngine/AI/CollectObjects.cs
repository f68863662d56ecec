/*
 * Three choices for which objects get collected: all, those in a volume, or children.
 */
using UnityEngine;

using UnityEngine.AI;

namespace UnityEngine.AI
{
	public enum CollectObjects
	{
		All,
		Volume,
		Children,
	}
}
