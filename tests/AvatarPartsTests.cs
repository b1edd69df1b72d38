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

        static int Id(string name)
        {
            return System.Array.FindIndex(Items.Items, i => i.data.name == name);
        }

        [Fact]
        public void EverySkillHasItsSixLevelsOverItsFirst()
        {
            foreach (var skill in SkillSystem.skills.Values)
            {
                int first = Id(skill.Name);
                Assert.True(first >= 0, skill.Name);
                for (int level = 2; level <= SkillSystem.skillUpgradeInfo.Count + 1; level++)
                    Assert.Equal(first, Items.Items[Id(skill.Name + level)].baseItem);
            }
            Assert.IsType<PassiveSkill>(Items.GetItem(Id("Ambush")));
            Assert.Null(Items.GetItem(-1));
            Assert.Null(Items.GetItem(Items.Items.Length));
        }

        [Fact]
        public void EquipmentHashCarriesEachSlot()
        {
            var equipment = new Equipment();
            equipment.EquipItem(Id("Knife"), EquipmentSlotType.None);
            equipment.EquipItem(Id("Uzi"), EquipmentSlotType.None);
            equipment.EquipItem(Id("AssaultRifle"), EquipmentSlotType.SecondaryWeapon);
            var copy = new Equipment();
            copy.EquipFromHash(equipment.itemHash);
            Assert.Equal(Id("Knife"), copy.PeekItem(EquipmentSlotType.MeleeWeapon));
            Assert.Equal(Id("Uzi"), copy.PeekItem(EquipmentSlotType.PrimaryWeapon));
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
            Assert.Equal(6.5f, attributes.GetCalculatedValue(AttributeType.PlayerVelocity));
            Assert.Equal(5.5f, attributes.GetCalculatedValueWithoutSmartModifier(AttributeType.PlayerVelocity));
            attributes.Clear();
            Assert.Equal(0, attributes.GetCalculatedValue(AttributeType.PlayerVelocity));
        }

        [Fact]
        public void SeededRandomRepeatsAndStaysInRange()
        {
            var a = new RNGState();
            var b = new RNGState();
            RandomXoroshiro.Seed(ref a, 42);
            RandomXoroshiro.Seed(ref b, 42);
            var values = Enumerable.Range(0, 100).Select(_ => RandomXoroshiro.NextFloat(ref a)).ToList();
            Assert.Equal(values, Enumerable.Range(0, 100).Select(_ => RandomXoroshiro.NextFloat(ref b)));
            Assert.All(values, v => Assert.InRange(v, 0f, 0.9999999f));
            Assert.True(values.Distinct().Count() > 90);
        }

        [Fact]
        public void LootItemGlowsInItsRarityColourAndFades()
        {
            var obj = new ItemsPrefabsLoader().LoadAndInstantiate("Uzi", SlotType.PrimaryWeapon, Rarity.Rare);
            var item = obj.GetComponent<Item>();
            Assert.Equal("Uzi(Clone)", obj.name);
            Color glow = item.psMaterial.GetColor("_Color"), rare = RarityColor.Get(Rarity.Rare);
            Assert.Equal((rare.r, rare.g, rare.b, item.defaultParticleColor), (glow.r, glow.g, glow.b, glow.a));
            item.SetProgress(0.5f);
            Assert.Equal(0.5f, item.progressRenderer.material.GetVector("_Progress").x);
            TransparencyManager.MakeTransparent(item.itemMaterial);
            TransparencyManager.SetOpacity(item.itemMaterial, 0.3f);
            Assert.Equal((3000, 0.3f), (item.itemMaterial.renderQueue, item.itemMaterial.GetColor("_Color").a));
            TransparencyManager.MakeOpaque(item.itemMaterial);
            Assert.Equal((-1, 1f), (item.itemMaterial.renderQueue, item.itemMaterial.GetColor("_Color").a));
        }
    }
}
