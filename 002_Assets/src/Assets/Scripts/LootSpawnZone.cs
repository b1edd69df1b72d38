using UnityEngine;


public class LootSpawnZone : MonoBehaviour
{
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.white;
		Gizmos.DrawWireSphere(base.transform.position, 10f);
	}
}
