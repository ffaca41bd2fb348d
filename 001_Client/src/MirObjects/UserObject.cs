using S = ServerPackets;

namespace Client.MirObjects
{
    /// <summary>
    /// The player's own character.
    /// </summary>
    public class UserObject : PlayerObject
    {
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
