/*
 * Plays multiplayer matches end to end: Play starts a match against MatchServer, and with
 * Backend.PlayersPerMatch at 2 the other player's game runs alongside in second. Each test issues
 * the requests the HUD or an avatar would send, such as hits, drops, item use and vehicle entry.
 * It then waits with Until and UntilSee for the server's answer to show in the local game, in the
 * other game or on screen. Bots per peer, players per match and the server's reachability are set
 * before or during Play to shape each match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Game;
using Client.Game.Buffs;
using Client.Game.Items;
using Client.MonoBehaviours;
using GameSparks.Server;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MultiplayerJobTests : MultiplayerTest
    {
        [Fact]
        public void PlayLandsTheAvatarInThePickedZoneAndSyncsTheClock()
        {
            Play(zone: 2);
            var position = Local.character.transform.position;
            // The spawn points of zone 2. The avatar must stand on one of them, compared in x and
            // z only, leaving height out.
            var points = GameObject.Find("PlayerSpawnPoints").GetComponentsInChildren<Client.MonoBehaviours.SpawnPoint>().Where(p => p.zoneId == 2);
            Assert.Contains(points, p => Math.Abs(p.transform.position.x - position.x) < 0.01f && Math.Abs(p.transform.position.z - position.z) < 0.01f);
            // The local game clock must agree with the match clock to within a tenth of a second.
            Assert.InRange(Game.GameTime - Match.Clock, -0.1f, 0.1f);
            See(Hud + "StatsBg(Clone)/PlayersLeft(Clone): 1");
        }

        [Fact]
        public void BotsFightAndTheirDeathsGoToTheServerAndBackInTheDeathLog()
        {
            MatchServer.BotsPerPeer = 3;
            Play();
            Assert.Equal(110, Local.Health); // the bots started off the spawn points and held fire on the parachute
            var bots = Game.BotManager;
            // Takes the bot nearest the player, by squared distance.
            var nearest = bots.bots.Select(b => b.avatarController).OrderBy(b => (b.character.transform.position - Local.character.transform.position).sqrMagnitude).First();
            // The player's shot, as the avatar's hit requests it.
            Game.RequestHitBot(nearest.id, Local.id, Game.ItemManager.knifeItemId, 1000, 0, false);

            // 1000 knife damage kills the bot, and the kill message names it.
            UntilSee("KillCanvas(Clone)/Message: You killed " + bots.GetBotName(nearest.id));
            Assert.Equal(1, Game.LocalClient.kills);
            // The other two meet far from the player, and fight.
            var others = bots.bots.Select(b => b.avatarController).ToArray();
            // The two remaining bots are sent to points 3 units apart, away from the player, so
            // they meet each other.
            Walk(others[0], new Vector3(200, 0, 200));
            Walk(others[1], new Vector3(203, 0, 200));
            // The death sought is one whose killer id is 200 or more, a bot's id, so it is a
            // bot-on-bot kill.
            Until(() => bots.botDeathLog.Exists(d => d.killerId >= 200));
            // Players left starts at 4, the player and three bots, and drops by one for each death
            // logged.
            UntilSee(Hud + "StatsBg(Clone)/PlayersLeft(Clone): " + (4 - bots.botDeathLog.Count));
        }

        [Fact]
        public void DamageHealingAndBuffsGoThroughTheServerAndComeBackInTheClientState()
        {
            Backend.PlayersPerMatch = 2;
            Play(zone: 2);
            Assert.Equal((110, 50), (Local.Health, Local.Armor));
            // The other player's shots, as its avatar's hits request them: armor takes them first.
            second.game.RequestHitPlayer(2, 1, second.game.ItemManager.uziItemId, 30, false);
            // Armor 50 takes hits first. The 30 leaves 20 armor, then the 40 spends those 20 and
            // the other 20 comes off health, 110 to 90.
            Until(() => Local.Armor == 20);
            Assert.Equal(110, Local.Health);
            second.game.RequestHitPlayer(2, 1, second.game.ItemManager.uziItemId, 40, false);
            Until(() => Local.Health == 90);
            Assert.Equal(0, Local.Armor);

            // An arrow makes the player bleed, a tick a second.
            int bow = Array.FindIndex(Settings.Instance.itemSettings.Items, i => i.data.name == "Bow");
            // A bow hit with the last flag set starts the bleed. The buff icon shows 3 seconds,
            // and when it ends health is 15 lower, at 75.
            second.game.RequestHitPlayer(2, 1, bow, 0, true);
            UntilSee(Hud + "BuffView/BuffIcon(Clone)/Time: 3");
            Until(() => !Local.GetBuffInfo(BuffType.Bleed).isActive);
            Assert.Equal(75, Local.Health);

            // A medkit picked up and used heals.
            var medkit = Game.LootManager.items.Values.First(i => i.itemId == Game.ItemManager.MedkitItemId);
            Walk(Local, medkit.gameObject.transform.position);
            // Walking onto the medkit picks it up, so the wait is for it to leave the loot list.
            Until(() => !Game.LootManager.items.ContainsKey(medkit.instanceId));
            Use(Game, Local, Game.ItemManager.MedkitItemId);
            Assert.Equal(AvatarController.State.UsingConsumable, Local.CurrentState);
            Until(() => Local.Health == 110);
            // The heal must reach the other game too, which sees the same health for avatar 1.
            Until(() => second.game.AvatarManager.GetAvatar(1).Health == 110);
        }

        [Fact]
        public void LootChestsGrenadesAndMinesReachTheOtherPlayer()
        {
            Backend.PlayersPerMatch = 2;
            Play(zone: 2);
            var other = second.game;
            // Takes the loot item nearest the player.
            var loot = Game.LootManager.items.Values.OrderBy(i => (i.gameObject.transform.position - Local.character.transform.position).sqrMagnitude).First();
            Walk(Local, loot.gameObject.transform.position);
            // The pickup reaches the other game as the item leaving its loot list.
            Until(() => !other.LootManager.items.ContainsKey(loot.instanceId));

            // Dropped as the HUD's dispose area drops it.
            Game.RequestItemDrop(loot.itemId, Local.character.transform.position + Vector3.forward, true);
            // The other game lists the dropped item under instance id 1000.
            Until(() => other.LootManager.items.TryGetValue(1000, out var dropped) && dropped.itemId == loot.itemId);

            // Use with a callback: the grenade is launched on a fixed trajectory, 10 units
            // backward.
            Use(Game, Local, Game.ItemManager.GrenadeItemId, () => Game.grenadeManager.Launch(new GrenadeManager.Trajectory
            {
                startPosition = Local.character.transform.position, direction = Vector3.back, distance = 10, a = -0.1f, b = 1,
            }, Game.ItemManager.GrenadeItemId, Game.LocalClientId));
            int grenade = Game.grenadeManager.projectiles.Last().id;
            Until(() => other.grenadeManager.projectiles.Any(p => p.id == grenade));
            // Once the throw ends, the player is back on foot.
            Until(() => Local.CurrentState == AvatarController.State.Foot);

            int turret = Array.FindIndex(Settings.Instance.itemSettings.Items, i => i.data.name == "Turret");
            // The turret is placed 3 units behind the player and is then tracked among the mines.
            Use(Game, Local, turret, () => Game.consumablesManger.SetConsumable(Local, Local.character.transform.position + Vector3.back * 3));
            int mine = Game.mineManager.mines.Last().id;
            Until(() => other.mineManager.mines.Any(m => m.id == mine));
            EngineLoop.Run(1);
            // After a second, the other game reports the turret's health as 50.
            Assert.Equal(50, other.mineManager.mines.Single(m => m.id == mine).health);

            // The other player picks up a weapon and dies to the player's shot: its chest falls for both, and opens for both.
            var weapon = other.LootManager.items.Values.Where(i => i.itemData is WeaponItemData).OrderBy(i => (i.gameObject.transform.position - second.Local.character.transform.position).sqrMagnitude).First();
            Walk(second.Local, weapon.gameObject.transform.position);
            Until(() => second.Local.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon) == weapon.itemId);
            Game.RequestHitPlayer(Local.id, second.Local.id, Game.ItemManager.uziItemId, 1000, false);
            // Both games run in one scene, so the dead player's chest appears twice as
            // Player(Clone), once in each game.
            Until(() => Chests().Count() == 2);
            Walk(Local, Chests().First().position);
            Until(() => !Chests().Any());
            // Opening the chest places the weapon at instance 40400 in both games.
            Assert.Equal(weapon.itemId, other.LootManager.items[40400].itemId);
            Assert.Equal(weapon.itemId, Game.LootManager.items[40400].itemId);
        }

        static IEnumerable<Transform> Chests()
        {
            return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "Player(Clone)");
        }

        [Fact]
        public void AnotherPlayersAvatarMovesDrivesAndUsesConsumablesFromItsStatePackets()
        {
            Backend.PlayersPerMatch = 2;
            Play(zone: 1);
            // Avatar 2 as the local game sees it, beside second.Local, the second game's own
            // avatar.
            var seen = Game.AvatarManager.GetAvatar(2);
            var them = second.Local;
            // Its stick held right for a second (the second player's input is the test's).
            for (float end = Time.time + 1; Time.time < end; EngineLoop.Step())
                them.CalculateVelocityByInput(Vector3.right);
            for (float end = Time.time + 0.5f; Time.time < end; EngineLoop.Step())
                them.CalculateVelocityByInput(Vector3.zero);
            Assert.True(them.character.transform.position.x > 3);
            // The second player moved more than 3 units right, and its copy here lies within 0.3
            // of it.
            Assert.InRange((seen.character.transform.position - them.character.transform.position).magnitude, 0, 0.3f);

            var vehicle = second.game.VehicleManager.GetVehicle(1);
            // The avatar walks to 2 units behind the vehicle and settles for half a second before
            // entering.
            Walk(them, vehicle.transform.position + Vector3.back * 2);
            EngineLoop.Run(0.5f);
            // The vehicle button.
            them.TryEnterInNearestVehicle();
            Until(() => seen.CurrentState == AvatarController.State.InVehicle);
            Assert.Equal(1, seen.VehicleId);
            vehicle.controls.throttle = 1;
            EngineLoop.Run(1);
            vehicle.controls.throttle = 0;
            EngineLoop.Run(1);
            // After a second of throttle and a second coasting, the vehicle here lies within 0.5
            // of the other game's.
            Assert.InRange((Game.VehicleManager.GetVehicle(1).transform.position - vehicle.transform.position).magnitude, 0, 0.5f);
            them.LeaveFromVehicle();
            Until(() => seen.CurrentState == AvatarController.State.Foot);

            // The second player needs a medkit in its inventory before it can use one.
            them.Inventory[second.game.ItemManager.MedkitItemId] = 1;
            Use(second.game, them, second.game.ItemManager.MedkitItemId);
            Until(() => seen.CurrentState == AvatarController.State.UsingConsumable);
            Assert.Equal(second.game.ItemManager.MedkitItemId, seen.chosenConsumable);
        }

        [Fact]
        public void WinningShowsTheFinishedScreenThenTheResultWithItsLeagueAndChest()
        {
            Backend.PlayersPerMatch = 2;
            MatchServer.BotsPerPeer = 1;
            Play(zone: 1);
            // Rating 90 before the result. The +30 below takes it to 120, across 100 into the next
            // league, which brings the new league window.
            account.rating = 90;
            // The player's shot at the other player's bot (240; its own is 220) counts in its damage; the other player
            // finishes both bots.
            Until(() => Game.AvatarManager.GetAvatar(240) != null && second.game.AvatarManager.GetAvatar(220) != null);
            Game.RequestHitBot(240, Local.id, Game.ItemManager.uziItemId, 100, 0, false);
            second.game.RequestHitBot(240, 2, Game.ItemManager.uziItemId, 1000, 0, false);
            second.game.RequestHitBot(220, 2, Game.ItemManager.uziItemId, 1000, 0, false);
            // With both bots dead, only the two players are left.
            UntilSee(Hud + "StatsBg(Clone)/PlayersLeft(Clone): 2");
            // Killing the other player leaves the player the winner in first place.
            Game.RequestHitPlayer(Local.id, 2, Game.ItemManager.uziItemId, 1000, false);
            UntilSee(Finished + "Label1: Winner!");
            See(Finished + "Place: 1");
            See(Finished + "Kills: Kills: 1");

            Until(() => !Game.HUD.matchFinishedScreen.anim.isPlaying);
            Click(Finished + "Button");
            const string result = "MainCanvas/MatchRewardView/WindowBg/";
            UntilSee(result + "PlaceCard/Mask/ValueLabel: 1");
            See(result + "KillsCard/Mask/ValueLabel: 1");
            See(result + "DamageCard/Mask/ValueLabel: 200");
            See(result + "DamageCard/Mask/SilverAmountLabel: 2");
            See(result + "PlaceCard/Mask/SilverAmountLabel: 50");
            See(result + "KillsCard/Mask/SilverAmountLabel: 5");
            See(result + "LeaguesBar/Scrollbar/Handle/DifScoreLabel: +30");
            UntilSee("[button] MainCanvas/NewLeagueWindow/WindowBg/Button");
            Assert.Equal(120, account.rating);
            Click("MainCanvas/NewLeagueWindow/WindowBg/Button");
            UntilSee("[button] MainCanvas/RewardView/ContinueButton");
            See("MainCanvas/RewardView/HeaderText: League reward");
            Click("MainCanvas/RewardView/ContinueButton");
            // After the league reward, the total silver is the damage, place and kills amounts: 2
            // + 50 + 5 = 57.
            UntilSee(result + "Button/TotalSilverLabel: 57");
            Click(result + "Button");
            UntilSee("MainCanvas/ChestView/NameText: Silver chest");
        }

        [Fact]
        public void LosingTheConnectionShowsTheDisconnectWindowUntilItIsBack()
        {
            MatchServer.BotsPerPeer = 1;
            Play();
            // With the server unreachable the connection window appears, and it goes once the
            // server is back.
            MatchServer.Reachable = false;
            UntilSee("[button] " + Hud + "ConnectionWindow/Window/ExitButton");
            MatchServer.Reachable = true;
            Until(() => !Shows(Hud + "ConnectionWindow/Window"));
            MatchServer.Reachable = false;
            UntilSee("[button] " + Hud + "ConnectionWindow/Window/ExitButton");
            // Exiting returns to the menu and its result screen.
            Click(Hud + "ConnectionWindow/Window/ExitButton");
            UntilSee("[button] MainCanvas/PlayButton");
            // Left alive with the bot alive: second place.
            UntilSee("MainCanvas/MatchRewardView/WindowBg/PlaceCard/Mask/ValueLabel: 2");
            See("MainCanvas/MatchRewardView/WindowBg/PlaceCard/Mask/SilverAmountLabel: 35");
        }
    }
}
