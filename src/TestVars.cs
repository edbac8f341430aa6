/*
 * Debug console variables registered through Lunar Console's CVarContainer attribute. Each has a
 * Korean display label and a default: boolean toggles, two integer overrides defaulting to 0, and
 * a server name string.
 */
using LunarConsolePlugin;

[CVarContainer]
public static class TestVars
{
    public static readonly CVar openGallery = new CVar("갤러리 모두 보기", false);
    public static readonly CVar openSecret = new CVar("시크릿 모두 보기", false);
    public static readonly CVar openChar = new CVar("캐릭터 모두 보기", false);
    public static readonly CVar useReleaseDate = new CVar("릴리즈날짜 적용", true);

    public static readonly CVar useApiServer = new CVar("Api 서버 사용", true);
    public static readonly CVar readFromGoogleSheet = new CVar("테이블 구글시트에서 읽기 (재시작시 적용)", false);

    public static readonly CVar forceEventGroup = new CVar("강제 이벤트그룹", 0);

    public static readonly CVar forceErrorCode = new CVar("강제 에러코드", 0);

    // 서버 
    public static readonly CVar server = new CVar("서버", "real");
}
