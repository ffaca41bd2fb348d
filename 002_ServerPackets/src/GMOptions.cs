/*
 * Bit flags that combine, so GameMaster with Superman is 5.
 */
using System;

[Flags]
public enum GMOptions : byte
{
    None = 0,
    GameMaster = 1,
    Observer = 2,
    Superman = 4
}
