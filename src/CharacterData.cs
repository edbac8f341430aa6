/// <summary>
/// Serializable row for one character, indexed by an int through IndexData. It holds the name
/// parts, starting and maximum affection, colours, default hair and wear, and the loading screen
/// image, four texts and colour.
/// </summary>
[System.Serializable]
public class CharacterData : IndexData<int>
{
    public System.Int32 Type;                            // 타입
    public System.String Asset;                            // 애셋
    public System.String Profile;                            // 프로필
    public System.String FirstName;                            // 첫글자 이름
    public System.String LastName;                            // 마지막글자 이름
    public System.String Text;                             // 설명
    public System.Int32 LoveStart;                            // 시작 호감도
    public System.Int32 LoveMax;                               // 최대 호감도
    public System.String Color;                            // 색깔
    public System.String DialogColor;                            // 대화창 색
    public System.Int32 StartHair;                            // 기본 머리
    public System.Int32 StartWear;                             // 기본 의상
    public System.String LoadingImage;                            // 로딩 이미지
    public System.String LoadingText1;                             // 로딩 텍스트 1
    public System.String LoadingText2;                             // 로딩 텍스트 2
    public System.String LoadingText3;                             // 로딩 텍스트 3
    public System.String LoadingText4;                             // 로딩 텍스트 4
    public System.String LoadingColor;                             // 로딩 색깔
}
