/*
 * Plays the balance-test match through the HUD and the inputs that MatchTest sets up. It covers
 * landing, walking, shooting and knifing the bot, loot, the belt of consumables and skills,
 * vehicles, the zone, leaving to the menu, armor, and a third weapon. Most checks read screen
 * lines by scene path through See, Shows and Until; others read the local avatar, the bot or
 * GameManager state directly. Several tests first move the bot 300 units away.
 */
using System.Linq;
using Client.Game;
using Client.Game.Buffs;
using Client.Game.Items;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MatchJobTests : MatchTest
    {
        /// <summary>
        /// Screen paths of HUD elements start with the HUD canvas's clone name. The belt sits under
        /// the HUD, while the weapon slots have their own root.
        /// </summary>
        const string Hud = "GameCanvas(Clone)/";
        const string Belt = Hud + "Consumables(Clone)/";
        const string Slots = "WeaponSlots(Clone)/";

        static float Y(string line)
        {
            return float.Parse(line.Split(' ')[^3], System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void TheAvatarLandsByParachute()
        {
            // The match starts with the avatar on the parachute above 8 units and no move stick on
            // screen. Land waits until the avatar is on foot near the ground, and the stick then
            // appears.
            Assert.InRange(game.GameTime, 0f, 0.1f);
            Assert.Equal(AvatarController.State.Parachute, Avatar.CurrentState);
            Assert.True(Avatar.character.transform.position.y > 8);
            Assert.False(Shows("[stick] " + Hud + "Joysticks/Move"));
            Land();
            See("[stick] " + Hud + "Joysticks/Move");
            Assert.Equal(Avatar.MaxHealth, Avatar.Health);
        }

        [Fact]
        public void TheAvatarWalksWithTheAxesAndTurns()
        {
            Land();
            // One second at full vertical axis moves the avatar between 3 and 6 units along z.
            Player.Axis("Vertical", 1);
            EngineLoop.Run(1);
            Player.Axis("Vertical", 0);
            Assert.InRange(Avatar.character.transform.position.z, 3f, 6f);
            Player.Axis("Horizontal", 1);
            EngineLoop.Run(1);
            Player.Axis("Horizontal", 0);
            Assert.True(Avatar.character.transform.position.x > 3f);
            // Moving right also turns the avatar, leaving its yaw between 10 and 90 degrees.
            Assert.InRange(Avatar.character.transform.eulerAngles.y, 10f, 90f);
        }

        [Fact]
        public void TheAvatarAimsAtABotAndShootsItDead()
        {
            Land();
            PickUp(game.ItemManager.uziItemId);
            See(Slots + "SecondaryWeaponButton/Epic_Weapon_equip/Rectangle_glow_v1/WeaponImage: [image Uzi]");
            // The bot to the right of where the camera looks: the aim turns to it.
            var bot = Bot;
            // The bot is placed 5 units right and 10 ahead. With F held the aim turns toward it,
            // and atan(5/10) is about 27 degrees, inside the asserted 15 to 40. The kill raises
            // kills to 1 and shows the kill message.
            bot.character.transform.position = Avatar.character.transform.position + new Vector3(5, 0, 10);
            Player.Hold("F", true);
            Until(() => bot.Health == 0);
            Assert.Equal(1, game.LocalClient.kills);
            Assert.InRange(Avatar.character.transform.eulerAngles.y, 15f, 40f);
            Until(() => Shows("KillCanvas(Clone)/Message: You killed"));
        }

        [Fact]
        public void TheAvatarKnifesABotUpClose()
        {
            Land();
            // 1.5 units ahead is within knife reach. The knife is also checked to be the item in
            // the melee slot.
            BotAhead(1.5f);
            int health = Bot.Health;
            Player.Hold("F", true);
            EngineLoop.Run(1);
            Assert.True(Bot.Health < health);
            Assert.Equal(game.ItemManager.knifeItemId, Avatar.Equipment.PeekItem(EquipmentSlotType.MeleeWeapon));
        }

        [Fact]
        public void TheAvatarPicksUpLootSwitchesAndReloadsWeaponsAndDropsOne()
        {
            const string Primary = Slots + "PrimaryWeaponButton/Epic_Weapon_equip/Rectangle_glow_v1/";
            const string Secondary = Slots + "SecondaryWeaponButton/Epic_Weapon_equip/Rectangle_glow_v1/";
            Land();
            Bot.character.transform.position = new Vector3(300, 1, 300);
            PickUp(game.ItemManager.uziItemId);
            PickUp(game.ItemManager.assaultRifleItemId);
            PickUp(game.ItemManager.MedkitItemId);
            See(Primary + "WeaponImage: [image AssaultRifle]");
            See(Secondary + "WeaponImage: [image Uzi]");
            // After the pickups the rifle holds the primary slot, but the look stick still shows
            // the Uzi.
            See(Hud + "Joysticks/Look/End/WeaponImage: [image Uzi]");
            See(Belt + "Consumables/Slot2/IconTop: [image Medkit]");

            Click(Slots + "PrimaryWeaponButton");
            Until(() => Shows(Hud + "Joysticks/Look/End/WeaponImage: [image AssaultRifle]"));
            // Shots at the air with the look stick, then the slot again reloads.
            Player.Touch(Hud + "Joysticks/Look", null);
            // The fire button stays held, so shooting goes on until the label reads 2 rounds.
            // Clicking the slot afterwards brings it to 30/0.
            Until(() => Shows(Primary + "Title/AmmoLabel: 2"));
            Player.Lift(Hud + "Joysticks/Look");
            See(Primary + "WeaponImage: [image AssaultRifle]");
            Click(Slots + "PrimaryWeaponButton");
            Until(() => Shows(Primary + "Title/AmmoLabel: 30/0"));

            // The medkit dragged onto the dispose area falls on the ground.
            Player.Touch(Belt + "Consumables/Slot2", new Vector2(400, 400));
            // Touching at (400, 400) and then lifting drops the medkit. One frame later its count
            // is 0 and the slot icon is gone, and the item then appears on the ground.
            Player.Lift(Belt + "Consumables/Slot2");
            EngineLoop.Step();
            Assert.Equal(0, Avatar.Inventory[game.ItemManager.MedkitItemId]);
            Assert.False(Shows(Belt + "Consumables/Slot2/IconTop"));
            Until(() => Shows("Medkit(Clone): at 0.0 0.0 6."));
        }

        [Fact]
        public void TheBeltThrowsAGrenadeHealsWithAMedkitAndUsesASkill()
        {
            Land();
            Bot.character.transform.position = new Vector3(300, 1, 300);
            See(Belt + "Consumables/Slot1/IconTop: [image Grenade]");
            See(Belt + "Skills/Skill2/IconTop: [image DefenceMode]");

            // The grenade is thrown and bursts (the aim's reach is not set: it falls at the avatar's feet).
            Player.Touch(Belt + "Consumables/Slot1", new Vector2(0, 150));
            // The slot is held for 0.2 s before release. The burst then hurts the avatar itself,
            // and the grenade count reaches 0.
            EngineLoop.Run(0.2f);
            Player.Lift(Belt + "Consumables/Slot1");
            Until(() => Avatar.Health < Avatar.MaxHealth);
            Assert.Equal(0, Avatar.Inventory[game.ItemManager.GrenadeItemId]);

            // Hurt, the avatar heals with a medkit: its health bar shows while it is used.
            PickUp(game.ItemManager.MedkitItemId);
            // Health is set to 50 so that the heal shows. The bar is awaited at 0.45 while the
            // medkit is used, health at 90, and then the bar hidden again.
            Avatar.Health = 50;
            Player.Touch(Belt + "Consumables/Slot1", null);
            Player.Lift(Belt + "Consumables/Slot1");
            Until(() => Avatar.CurrentState == AvatarController.State.UsingConsumable);
            Until(() => Shows(Hud + "HPProgressbar: [bar 0.45]"));
            Until(() => Avatar.Health == 90);
            Until(() => !Shows(Hud + "HPProgressbar"));

            // The skill puts up a shield.
            Player.Touch(Belt + "Skills/Skill2", null);
            Player.Lift(Belt + "Skills/Skill2");
            // The shield's buff is found through the chosen consumable item: its data.buff indexes
            // Avatar.buffs.
            Until(() => Avatar.buffs[(int)Client.MonoBehaviours.Settings.Instance.itemSettings.Items[Avatar.chosenConsumable].data.buff].isActive);
            Until(() => Shows(Belt + "Skills/Skill2/Cooldown/Text: "));
            // Its buff runs out after its ticks, one a second.
            See(Hud + "BuffView/BuffIcon(Clone)/Time: 5");
            // 3.5 s later the buff timer reads 2 instead of 5, and the icon must be gone within
            // the limit of 2 passed to Until.
            EngineLoop.Run(3.5f);
            See(Hud + "BuffView/BuffIcon(Clone)/Time: 2");
            Until(() => !Shows(Hud + "BuffView/BuffIcon(Clone)"), 2);
        }

        [Fact]
        public void TheAvatarEntersDrivesAndLeavesAVehicle()
        {
            Land();
            Bot.character.transform.position = new Vector3(300, 1, 300);
            Player.Axis("Vertical", 1);
            // Walking forward brings the vehicle button on screen. The axis is released before
            // entering.
            Until(() => Shows("[button] " + Hud + "VehicleButton"));
            Player.Axis("Vertical", 0);
            Click(Hud + "VehicleButton");
            Assert.Equal(AvatarController.State.InVehicle, Avatar.CurrentState);
            var vehicle = game.VehicleManager.GetVehicle(Avatar.VehicleId);
            Player.Axis("Vertical", 1);
            EngineLoop.Run(2);
            Player.Axis("Vertical", 0);
            // Two seconds at full vertical axis carry the vehicle past z = 12.
            Assert.True(vehicle.transform.position.z > 12f);
            Click(Hud + "VehicleButton");
            Assert.Equal(AvatarController.State.Foot, Avatar.CurrentState);
            // Beside the car, on the ground.
            EngineLoop.Run(1);
            Assert.InRange(Avatar.character.transform.position.y, 0.9f, 1.1f);
            // After leaving and one second to settle, the avatar stands between y = 0.9 and 1.1,
            // more than 1 unit from the vehicle on the XZ plane.
            Assert.True(Client.Utility.DistanceXZ(Avatar.character.transform.position, vehicle.transform.position) > 1f);
        }

        [Fact]
        public void TheZoneShrinksAndHurtsOutsideIt()
        {
            Land();
            Bot.character.transform.position = new Vector3(0, 1, 300);
            See(Hud + "PlayerZoneScheme(Clone)/Time: 00:5");
            // At the first zone's edge, away from where the next one lies.
            Avatar.character.transform.position = new Vector3(-395, 1, 0);
            // Two seconds at x = -395 leave health full. After the zone reaches BlueRedDynamic
            // (Until is given 70), its radius is below 400 and the avatar is losing health.
            EngineLoop.Run(2);
            Assert.Equal(Avatar.MaxHealth, Avatar.Health);
            Until(() => game.ZoneInfoProcessor.GetZoneInfo().state == Client.Game.Zone.ZoneState.BlueRedDynamic, 70);
            EngineLoop.Run(3);
            Assert.True(game.ZoneInfoProcessor.GetZoneInfo().curZone.radius < 400);
            Assert.True(Avatar.Health < Avatar.MaxHealth);
        }

        [Fact]
        public void ThePKeyLeavesForTheMenu()
        {
            Land();
            // P leaves the match. The menu's player name shows Guest, and no HUD line remains.
            Key("P");
            Until(() => Shows("MainCanvas/Head/Content/PlayerName: Guest"));
            Assert.False(Shows(Hud));
        }
    
        [Fact]
        public void ArmorTakesAHitFirstAndBotsHitHalf()
        {
            Land();
            Avatar.Armor = 20;
            // A 30-point zone hit against 20 armor takes the armor to 0 and 10 off health.
            game.RequestHitPlayer((int)Client.Network.Game.DamageSource.Zone, Avatar.id, -1, 30, false);
            Assert.Equal((0, Avatar.MaxHealth - 10), (Avatar.Armor, Avatar.Health));
            Avatar.Armor = 20;
            // The same 30 from the bot with a rifle takes armor from 20 to 5 and also 10 off
            // health.
            game.RequestHitPlayer(Bot.id, Avatar.id, game.ItemManager.assaultRifleItemId, 30, false);
            Assert.Equal((5, Avatar.MaxHealth - 10), (Avatar.Armor, Avatar.Health));
        }

        [Fact]
        public void AThirdWeaponTakesThePrimarysPlaceAndDropsIt()
        {
            Land();
            PickUp(game.ItemManager.uziItemId);
            PickUp(game.ItemManager.assaultRifleItemId);
            int primary = Avatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
            // The instance id the next dropped item is expected to get: local client id × 500 plus
            // the loot offset. For example, client 2 with offset 0 gives 1000, and the item
            // dropped after it gets 1001.
            int instance = game.LocalClientId * 500 + game.LootManager.instanceOffset;
            game.RequestItemDrop(game.ItemManager.BarrageFireItemId, Avatar.character.transform.position);
            // Picking up the barrage gun returns its id. With both weapon slots full, it takes one
            // of them, and the old primary is dropped as instance + 1.
            Assert.Equal(game.ItemManager.BarrageFireItemId, game.RequestItemPickup(instance));
            Assert.Contains(game.ItemManager.BarrageFireItemId, new[] { Avatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon), Avatar.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon) });
            Assert.DoesNotContain(primary, new[] { Avatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon), Avatar.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon) });
            Assert.Equal(primary, game.LootManager.items.Values.Single(i => i.instanceId == instance + 1).itemId);
        }
    }
}
