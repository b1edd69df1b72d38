/*
 * Defines the rarity-to-color lookup and the ScriptableObject data for items. A shared ItemData
 * base holds slot, rarity, buff parameters and attribute arrays. Armor, consumable, modifier,
 * passive-skill and weapon subclasses extend it and can be created as assets from Unity's Create
 * menu. WeaponSlots reads rarity and base attributes from these assets, and PickUpLootViewManager
 * checks for WeaponItemData.
 */
using System;
using Client.Game.Attributes;
using Client.Game.Buffs;
using UnityEngine;

namespace Client.Game.Items
{
    public static class RarityColor
    {
        /// <summary>
        /// Rarity values without a case fall back to opaque white; every returned color has alpha
        /// 255.
        /// </summary>
        public static Color32 Get(Rarity rarity)
        {
            switch (rarity)
            {
                case Rarity.Common:
                    return new Color32(120, 112, 112, 255);
                case Rarity.Uncommon:
                    return new Color32(5, 133, 0, 255);
                case Rarity.Rare:
                    return new Color32(0, 107, 255, 255);
                case Rarity.Epic:
                    return new Color32(83, 0, 255, 255);
                case Rarity.Legendary:
                    return new Color32(135, 0, 255, 255);
            }

            return new Color32(255, 255, 255, 255);
        }
    }

    /// <summary>
    /// Предмет игры (оружие, броня, расходник, скил): общая часть данных.
    /// </summary>
    public class ItemData : ScriptableObject
    {
        /// <summary>
        /// Passed, together with the trimmed asset name, to load the item's sprite in WeaponSlots.
        /// </summary>
        public SlotType slot;
        /// <summary>
        /// RarityColor maps this to the title, glow and particle colors in WeaponSlots.
        /// </summary>
        public Rarity rarity;
        public BuffType buff;
        public float buffAmount;
        public float buffPeriod;
        public int buffTicks;
        public float buffMaxAmount;
        /// <summary>
        /// WeaponSlots reads the first WeaponAmmoInClip entry here as the clip size.
        /// </summary>
        public AttributeValue[] baseAttributeValues;
        public AttributeValue[] absoluteModifiers;
        /// <summary>
        /// In percent.
        /// </summary>
        public AttributeValue[] relativeModifiers;
    }

    /// <summary>
    /// Adds a Create menu entry for this asset type; every item type here uses order 3.
    /// </summary>
    [CreateAssetMenu(fileName = "Armor", menuName = "Armor", order = 3)]
    public class ArmorItemData : ItemData
    {
        /// <summary>
        /// Range only limits the inspector slider to 0..300; code can still assign any int.
        /// </summary>
        [Range(0, 300)]
        public int armorAmount;
    }

    [CreateAssetMenu(fileName = "Consumable", menuName = "Consumable", order = 3)]
    public class ConsumableItemData : ItemData
    {
        //Animation settings
        public ConsumableAnimationType animationType;
        public bool resetWeaponState;

        // Use settings
        public ConsumableTarget target;
        public ConsumableEffect effect;
        public ConsumableEffectCondition effectCondition;
        public bool Skill;
        public bool Interruptible;
        public float Time;
        public float DelayAfterUsage;
        public float Cooldown;
        public float ReachDistance;
        public bool ShowProgress;
        public bool IgnoreStun;

        [Header("Effect settings")]
        public float MinEffectHealth;
        public float EffectHealth;
        public float MaxHealthEffectRadius;
        public float EffectRadius;
        public float EffectDelay;
        public float EffectDuration;
        public bool showEnemyDirectionLine;
        public AudioClip usageAudioClip;

        [Header("Projectile settings")]
        public bool Projectile;
        public bool CheckHit;
        public bool StopOnHit;
        public bool Dash;
        public bool Roll;
        public float ProjectileSpeed;
        public float ProjectileFadeTime;

        [Header("Weapon skill settings")]
        public bool useUpperBodyLayer;
    }

    [CreateAssetMenu(fileName = "ItemModifier", menuName = "ItemModifier", order = 3)]
    public class ItemModifier : ItemData
    {
        public string skill;
        public float range;
        public float damage;
        public float relativeDamage;
        public float buffTime;
        public float critChance;
        public float cooldown;
        /// <summary>
        /// Hidden in the inspector, but still serialized as a public field.
        /// </summary>
        [HideInInspector]
        public int item;
    }

    [CreateAssetMenu(fileName = "PassiveSkill", menuName = "PassiveSkill", order = 3)]
    public class PassiveSkill : ItemData
    {
        /// <summary>
        /// Unity stores enum fields in assets as integers, so reordering or inserting members
        /// changes what existing assets mean; the same holds for Action.
        /// </summary>
        public enum Condition
        {
            Always,
            Kill,
            HealthDecreasedBy10Percent,
            HealthDecreasedBy70Percent,
            Pickup,
            InBush,
            Heal,
            AbilityHit,
            Hit,
            RifleEquip
        }

        public enum Action
        {
            None,
            AddArmor,
            RestoreHealth,
            Regeneration,
            Evolve,
            IncreaseHealingEffect,
            DeathMark,
            ReturnDamage
        }

        public Condition condition;
        public Buffs.LocalBuffType localBuffType;
        public Action action;
        public int amount;

        public float Cooldown;
    }

    /// <summary>
    /// PickUpLootViewManager tests a pickup target's data against this type to decide whether the
    /// swap prompt applies.
    /// </summary>
    [CreateAssetMenu(fileName = "Weapon", menuName = "Weapon", order = 3)]
    public class WeaponItemData : ItemData
    {
        public WeaponType weaponType;
        public FireMode fireMode;

        public FinishingAnimWeapon finishingWeaponType;

        public float shotImpulseCoef;
        public bool useUpperBodyLayer;
    }
}
