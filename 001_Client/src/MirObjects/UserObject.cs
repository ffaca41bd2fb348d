using S = ServerPackets;

namespace Client.MirObjects
{
    /// <summary>
    /// The player's own character.
    /// </summary>
    public class UserObject : PlayerObject
    {
        public UserItem[] Inventory = new UserItem[0], Equipment = new UserItem[0];
        // Season pass level, and experience as a percentage of the next level.
        public int SeasonLevel, SeasonExperience;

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
