/*
 * Plain per-profile figures: session number, signup date and matches played this session.
 */
using System;

namespace Client.Network
{
    public struct ProfileStats
    {
        public int sessionNum;
        public DateTime signupDate;
        public int matchesCountInCurrentSession;
    }
}
