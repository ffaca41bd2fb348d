using System.Collections.Generic;
using S = ServerPackets;

namespace Client.MirObjects
{
    /// <summary>
    /// The player's own character.
    /// </summary>
    public class UserObject : PlayerObject
    {
        // AchievementValues[Index - 1]: progress of each achievement, -1 once claimed.
        public List<int> AchievementValues = new List<int>();
        public int AchievementPoints;
        public ushort AbilityLevel;

        // Owned cards and collectable set rewards; shiny ones are index + 10000.
        public List<int> Cards = new List<int>(), CardRewards = new List<int>();
        public int CardPoints;

        public UserObject(S.UserInformation info)
        {
            ObjectID = info.ObjectID;
            Name = info.Name;
            Level = info.Level;
            Class = info.Class;
            Gender = info.Gender;
        }
    }
}
