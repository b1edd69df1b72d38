/*
 * Draws an aiming line for the local avatar through one LineRenderer that the constructor creates.
 * Each frame, Update hides the line unless the avatar is on foot, holds a ready shooting weapon in
 * the primary slot and that weapon has a bullet spawn point. Otherwise it stretches the line from
 * the spawn point along the look direction to the first physics hit.
 */
using Client.Game.Attributes;
using Client.Game.Items;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
	class Laser
	{
		readonly GameManager gameManager;

		readonly LineRenderer lineRenderer;
		/// <summary>
		/// Reused every frame: index 0 holds the start point and index 1 holds the end point.
		/// </summary>
		readonly Vector3[] linePositions = new Vector3[2];

		internal Laser(GameManager gameManager)
		{
			this.gameManager = gameManager;

			var laserGameObject = new GameObject("Laser");
			lineRenderer = laserGameObject.AddComponent<LineRenderer>();
			lineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			lineRenderer.receiveShadows = false;
			lineRenderer.material = Resources.Load<Material>("Materials/Line");
		}

		internal void Update()
		{
			var avatar = gameManager.AvatarManager.LocalAvatar;
			if(avatar == null)
			{
				return;
			}

			if(avatar.CurWeaponState != AvatarController.WeaponState.Ready
				||
				avatar.CurrentState != AvatarController.State.Foot
				||
				avatar.CurWeaponType != AvatarController.WeaponType.Shoot
				||
				avatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon) < 0
				||
				avatar.primaryWeapon.bulletSpawn == null)
			{
				lineRenderer.enabled = false;
				return;
			}
			lineRenderer.enabled = true;

			var bulletSpawn = gameManager.AvatarManager.LocalAvatar.primaryWeapon.bulletSpawn.position;
			var direction = gameManager.AvatarManager.LocalAvatar.LookDirection;
			// The ray starts 0.1 units ahead of the spawn point and reaches at most 15 units; on a
			// miss the end point sits at the same 15 units.
			if(Physics.Raycast(bulletSpawn + direction * 0.1f, direction, out var hit, 15f))
			{
				linePositions[1] = hit.point;
			}
			else
			{
				linePositions[1] = bulletSpawn + direction * 15f;
			}
			linePositions[0] = bulletSpawn;

			lineRenderer.SetPositions(linePositions);
		}
	}
}
