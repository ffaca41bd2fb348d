public static class Globals
{
    // The Prguse images offered as chat-bubble avatars: ChatBubbleAvatarCount images from ChatBubbleAvatarStart.
    private const int ChatBubbleAvatarStart = 1, ChatBubbleAvatarCount = 40;

    /// <summary>
    /// The avatar images in the picker's order.
    /// </summary>
    public static int[] GetChatBubbleAvatarIndices()
    {
        int[] indices = new int[ChatBubbleAvatarCount];
        for (int i = 0; i < indices.Length; i++)
            indices[i] = ChatBubbleAvatarStart + i;
        return indices;
    }

    /// <summary>
    /// 0 stands for no avatar (an empty picker slot).
    /// </summary>
    public static bool IsValidChatBubbleAvatar(int index)
    {
        return index >= ChatBubbleAvatarStart && index < ChatBubbleAvatarStart + ChatBubbleAvatarCount;
    }

    // The wardrobe's category buttons, in order.
    public static readonly WardrobeCategory[] WardrobeCategories = { WardrobeCategory.Armour, WardrobeCategory.Weapon, WardrobeCategory.Helmet };
}
