/// <summary>
/// Result of a server call: the server's "code", or one the client sets itself (Fail,
/// Disconnect, InvalidJson).
/// </summary>
public enum ErrorCode
{
    Success = 0,

    // client
    Fail = 1,
    Disconnect = 2,
    InvalidJson = 3,

    // session, account
    Unauthorized = 100,
    InvalidToken = 101,
    InvalidUid = 102,
    SuspendedUser = 103,
    WithdrawnUser = 104,
    AlreadyLinkedAccount = 105,
    UnderMaintenance = 199,

    // request
    InvalidNovel = 200,
    InvalidEpisode = 201,
    InvalidCharacter = 202,
    InvalidItem = 203,
    InvalidGalleryItem = 204,
    InvalidBranch = 205,
    InvalidReadline = 206,

    // state
    NovelNotOpen = 300,
    EpisodeNotOpen = 301,
    ItemNotOpen = 302,
    GalleryItemNotOpen = 303,
    EpisodeAlreadyOpen = 304,
    ItemAlreadyOpen = 305,
    GalleryItemAlreadyOpen = 306,

    // price
    LackOfMoney = 400,
    LackOfDiamond = 401,
    LackOfHeart = 402,
    LackOfLove = 403,

    // store
    AlreadyItemPurchased = 500,
    PurchaseFailure = 501,
    AlreadyConfirmed = 502,
    InvalidProduct = 503,
    InvalidPurchaseToken = 504,
    EventItemWrongTime = 505,

    // rewards
    RewardNotOpen = 600,
    RewardAlreadyGiven = 601,
}
