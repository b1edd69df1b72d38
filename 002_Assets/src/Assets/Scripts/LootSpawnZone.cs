/*
 * Draws a white wire sphere of radius 10 around the object's position as an editor gizmo.
 */
using UnityEngine;


public class LootSpawnZone : MonoBehaviour
{
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.white;
		Gizmos.DrawWireSphere(transform.position, 10f);
	}
}
