/*
 * Checks two pieces of avatar state that are built from the shared item and character settings. An
 * Equipment rebuilt from another Equipment's itemHash must hold the same item in each slot. An
 * AttributesContainer adds a SmartModifier's value at the moment the total is read. Items are
 * found by name in the settings' item list, so these tests depend on those names being there.
 */
using System.Linq;
using Client.Game;
using Client.Game.Attributes;
using Client.Game.Items;
using Client.MonoBehaviours;
using Client.Network.Lobby.Skills;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class AvatarPartsTests : EngineTest
    {
        static Settings.ItemSettings Items
        {
            get { return Settings.Instance.itemSettings; }
        }

        /// <summary>
        /// Returns the index of the named entry in Items.Items, or -1 when no entry has that name.
        /// The tests use this index as the item id.
        /// </summary>
        static int Id(string name)
        {
            return System.Array.FindIndex(Items.Items, i => i.data.name == name);
        }

        [Fact]
        public void EquipmentHashCarriesEachSlot()
        {
            var equipment = new Equipment();
            // Slot None lets Equipment choose the slot. The asserts below expect the knife in
            // MeleeWeapon and the Uzi in PrimaryWeapon.
            equipment.EquipItem(Id("Knife"), EquipmentSlotType.None);
            equipment.EquipItem(Id("Uzi"), EquipmentSlotType.None);
            equipment.EquipItem(Id("AssaultRifle"), EquipmentSlotType.SecondaryWeapon);
            var copy = new Equipment();
            copy.EquipFromHash(equipment.itemHash);
            Assert.Equal(Id("Knife"), copy.PeekItem(EquipmentSlotType.MeleeWeapon));
            Assert.Equal(Id("Uzi"), copy.PeekItem(EquipmentSlotType.PrimaryWeapon));
            // The hash's top byte holds the secondary weapon as its id plus one. For example, id 7
            // is stored as 8 << 24.
            Assert.Equal(Id("AssaultRifle") + 1, copy.itemHash >> 24);
            Assert.Equal(-1, copy.PeekItem(EquipmentSlotType.Drone));

            var attributes = new AttributesContainer();
            copy.AddModifiers(attributes, true);
            Assert.Equal(25, attributes.GetCalculatedValue(AttributeType.WeaponBulletDamage));
        }

        [Fact]
        public void SmartModifiersAddTheirLiveValue()
        {
            var attributes = new AttributesContainer();
            attributes.AddModifiers(Settings.Instance.GetCharacterSettings(CharacterType.Scout).passiveAbilities);
            var modifier = new SmartModifier();
            attributes.AddSmartModifier(AttributeType.PlayerVelocity, modifier);
            modifier.value = 1f;
            // The smart modifier's value is set after it was added, and the total still includes
            // it: 5.5 from the Scout's passives plus 1 gives 6.5.
            Assert.Equal(6.5f, attributes.GetCalculatedValue(AttributeType.PlayerVelocity));
            Assert.Equal(5.5f, attributes.GetCalculatedValueWithoutSmartModifier(AttributeType.PlayerVelocity));
            attributes.Clear();
            Assert.Equal(0, attributes.GetCalculatedValue(AttributeType.PlayerVelocity));
        }
    }
}
