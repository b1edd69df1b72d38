/*
 * Caches the integer hashes of Animator parameter names once, when the type is initialised, so
 * callers pass ints instead of hashing strings on every animator call. Each hash is taken from the
 * exact string shown. The string must equal the parameter's name in the animator controller, and
 * renaming a field here does not change which parameter it addresses. Several field names differ
 * from their parameter strings, so search by the string when tracing a parameter in the
 * controller.
 */
using UnityEngine;

namespace Client.Game
{
	public static class AnimatorHashes
	{
		public static readonly int State = Animator.StringToHash("State");
		public static readonly int DotProductForward = Animator.StringToHash("DotProductForward");
		public static readonly int DotProductRight = Animator.StringToHash("DotProductRight");
		public static readonly int Crouch = Animator.StringToHash("Crouch");
		/// <summary>
		/// The hashed name here is "Weapon_Tip", not the field name.
		/// </summary>
		public static readonly int WeaponType = Animator.StringToHash("Weapon_Tip");
		public static readonly int Shoot = Animator.StringToHash("Shoot");
		public static readonly int ShootSpeed = Animator.StringToHash("ShootSpeed");
		public static readonly int Skill = Animator.StringToHash("Skill");
		public static readonly int Equip = Animator.StringToHash("Equip");
		public static readonly int UnEquip = Animator.StringToHash("UnEquip");
		public static readonly int ConsumableSpeedMultiplier = Animator.StringToHash("ConsumableSpeedMultiplier");
		/// <summary>
		/// Hashes the parameter "Grenade", so the controller parameter must be named that, not
		/// after the field.
		/// </summary>
		public static readonly int GrenadeTriggerAnim = Animator.StringToHash("Grenade");
		public static readonly int RPGAnim = Animator.StringToHash("RPG");
		public static readonly int EquipTimeMult = Animator.StringToHash("EquipTimeMult");
		public static readonly int UnequipTimeMult = Animator.StringToHash("UnequipTimeMult");
		public static readonly int RiseFromKneeTimeMult = Animator.StringToHash("RiseFromKneeTimeMult");
		/// <summary>
		/// The hash is of this exact spelling, so it has to match the controller parameter
		/// character for character.
		/// </summary>
		public static readonly int EathquakeSkillTrigger = Animator.StringToHash("EathquakeSkillTrigger");
		public static readonly int BerserkSkillTrigger = Animator.StringToHash("BerserkSkillTrigger");
		public static readonly int InvisibilitySkillTrigger = Animator.StringToHash("InvisibilitySkillTrigger");
		public static readonly int MoveAnimMultiplier = Animator.StringToHash("MoveAnimMultiplier");
		public static readonly int BoulderSkillTrigger = Animator.StringToHash("BoulderSkillTrigger");
		public static readonly int BowSkillTrigger = Animator.StringToHash("BowSkillTrigger");
		public static readonly int ShotSkillTrigger = Animator.StringToHash("ShotSkillTrigger");
		public static readonly int DefenceModeSkillTrigger = Animator.StringToHash("DefenceModeSkillTrigger");
		public static readonly int RunningState = Animator.StringToHash("RunningState");
		public static readonly int WeaponState = Animator.StringToHash("WeaponState");
		public static readonly int ApplyWeaponState = Animator.StringToHash("ApplyWeaponState");
		public static readonly int FinishingAnimNum = Animator.StringToHash("FinishingAnimNum");
		public static readonly int FinishingKillerTrigger = Animator.StringToHash("FinishingKiller");
		public static readonly int FinishingVictimTrigger = Animator.StringToHash("FinishingVictim");
		public static readonly int FinishingSpeed = Animator.StringToHash("FinishingSpeed");
		/// <summary>
		/// The two UI pose fields address the generically named parameters "Ui_01" and "Ui_02".
		/// </summary>
		public static readonly int InspectionPoseUI = Animator.StringToHash("Ui_01");
		public static readonly int PreparationPoseUI = Animator.StringToHash("Ui_02");
		public static readonly int UnlockedPoseUI = Animator.StringToHash("UnlockedPoseUI");
	}
}
