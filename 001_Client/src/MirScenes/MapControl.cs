using System.Collections.Generic;
using Client.MirControls;
using Client.MirObjects;

namespace Client.MirScenes
{
    /// <summary>
    /// The current map and the objects on it.
    /// </summary>
    public sealed class MapControl : MirControl
    {
        public static List<MapObject> Objects = new List<MapObject>();

        public int MapIndex;
        public string Title = string.Empty;
    }
}
