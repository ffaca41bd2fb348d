/*
 * Fields shared by map objects, plus the static player's own UserObject.
 */
namespace Client.MirObjects
{
    public abstract class MapObject
    {
        public static UserObject User;

        public uint ObjectID;
        public string Name = string.Empty;
        public System.Drawing.Point CurrentLocation;
    }
}
