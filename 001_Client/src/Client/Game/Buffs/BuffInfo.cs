/*
 * Holds one buff's state: type, caster and weapon ids (both default to -1), remaining ticks,
 * period, amount and inactive timing.
 */
using UnityEngine;

namespace Client.Game.Buffs
{
    public class BuffInfo
    {
        public BuffType buffType;
        public int caster = -1;
        public int weaponId = -1;
        public int remainingTicks;
        public float period;
        public float amount;
        public bool isActive;
        public float inactiveTime;
    }
}
