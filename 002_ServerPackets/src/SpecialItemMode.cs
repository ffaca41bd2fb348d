public enum SpecialItemMode : short
{
    None
}
