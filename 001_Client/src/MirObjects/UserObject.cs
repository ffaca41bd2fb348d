using S = ServerPackets;

namespace Client.MirObjects
{
    /// <summary>
    /// The player's own character.
    /// </summary>
    public class UserObject : PlayerObject
    {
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
