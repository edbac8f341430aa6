/// <summary>
/// The kinds of speech box (DialogManager picks one from a row's MsgBox and seat): the scene's
/// large and small boxes, each with a heart form, the profile box for a speaker not on stage,
/// notice, feedback, the boxes of an event and of a phone call, monologue and cover.
/// </summary>
public enum DialogType
{
    Normal,
    NormalHeart,
    NormalSmall,
    NormalSmallHeart,
    Profile,
    ProfileHeart,
    Notice,
    Feedback,
    EventUp,
    EventDown,
    EventDownHeart,
    PhoneUp,
    PhoneDown,
    PhoneDownHeart,
    Monologue,
    Cover,
}
