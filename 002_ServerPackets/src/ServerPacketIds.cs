/// <summary>
/// Ids are assigned by position from 0, as in ClientPacketIds: server and client must be built
/// from the same list.
/// </summary>
public enum ServerPacketIds : short
{
    UserInformation,
    MapInformation,
    Chat,
    ChestOpening,
    LottoDialogData,
    LottoDrawLive,
    LottoDrawResult,
    BingoDialogData,
    BingoDrawLive,
    RouletteDialogData,
    RouletteSpinResult,
    PityDropDialogData,
    PityDropProgressUpdate,
    LFMListings,
    LFMMapList,
    LFMApplicationResult,
    NearbyPlayerList,
    GroupMeetingPoint,
    MapMeetingPoints,
    GroupRunHistory,
    LootRollStart,
    LootRollUpdate,
    LootRollResult,
    LiveGroupRollRankings,
    MapEventProgress,
    NewItemInfo,
    UserInventory,
    SeasonPassData
}
