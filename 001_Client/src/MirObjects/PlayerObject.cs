/*
 * Adds class, gender and level to a map object.
 */
namespace Client.MirObjects
{
    public class PlayerObject : MapObject
    {
        public MirClass Class;
        public MirGender Gender;
        public ushort Level;
    }
}
