/*
 * Holds a door's state, image index, last tick and map location.
 */
using System.Drawing;

public class Door
{
    public byte index;
    public DoorState DoorState;
    public byte ImageIndex;
    public long LastTick;
    public Point Location;

}
