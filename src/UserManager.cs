using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UniRx.Async;
using System.Linq;
using SimpleJSON;

public class UserManager : Singleton<UserManager>
{
    /// <summary>
    /// File name of the serialized User under the userdata folder; each novel is saved beside it as
    /// "novel_" followed by its index.
    /// </summary>
    private const string UserPath = "user";
    /// <summary>
    /// Measured in DateTime ticks of 100 ns, so 50,000,000 ticks is 5 seconds between heart-charge
    /// requests.
    /// </summary>
    private const long HeartCheckInterval = 50000000;

    /// <summary>
    /// Tick time of the last heart-charge request; 0 means none since Init or Logout, so the next
    /// check is not throttled.
    /// </summary>
    private long lastHeartCheckTime = 0;
    private User _user;
    /// <summary>
    /// Keyed by novel index; filled by LoadNovel from disk, by GetNovel with createIfNull in local
    /// mode, and by ResponseHandler from server replies.
    /// </summary>
    private Dictionary<int, UserNovel> _userNovels;

    /// <summary>
    /// Makes Init run once; only CleanUp clears it, which lets the next Init reload from disk.
    /// </summary>
    private bool isInitiated = false;
    private Action onNetworkStart;
    private Action onNetworkEnd;
    /// <summary>
    /// The third argument handed to this handler is a continuation; for a disconnect, CallApi waits
    /// until the handler invokes it.
    /// </summary>
    private Action<string, ErrorCode, Action> onNetworkError;
    /// <summary>
    /// Per-novel line counts, saved as JSON in PlayerPrefs under the key UID + ".novelTotalLines";
    /// GetNovelProgress divides the read count by this one.
    /// </summary>
    private Dictionary<int, int> novelTotalLines = new Dictionary<int, int>();
    /// <summary>
    /// Same layout as novelTotalLines, stored under UID + ".novelReadLines".
    /// </summary>
    private Dictionary<int, int> novelReadLines = new Dictionary<int, int>();
    /// <summary>
    /// Number of passes CallApi's request loop makes.
    /// </summary>
    private const int TryCount = 1;
    /// <summary>
    /// Set only from a server reply in ResponseHandler and cleared by Logout and CleanUp;
    /// CheckHeartCharge and the PlayerPrefs line counters do nothing while it is empty.
    /// </summary>
    private string uid = null;
    /// <summary>
    /// Added to every request body by CallApi once a reply has supplied it, except for login calls
    /// without "setLink".
    /// </summary>
    private string sessionToken = null;
    /// <summary>
    /// In-memory copy of the device id; GetDeviceId fills it from PlayerPrefs "duid" or from the
    /// device.
    /// </summary>
    private string deviceUid = null;
    /// <summary>
    /// Set by Login before the attempt finishes, so it holds the method being tried even if that
    /// login fails.
    /// </summary>
    private LoginMethod curLoginMethod;
    /// <summary>
    /// The "data" node of the latest reply; ResponseHandler sets it to null first, so an unparsable
    /// reply leaves it null.
    /// </summary>
    private JSONNode lastResponseData = null;

    public User User
    {
        get { return _user; }
        private set { _user = value; }
    }

    public Dictionary<int, UserNovel> UserNovels
    {
        // Created on first access if Init has not yet made the dictionary.
        get { if ( _userNovels == null ) { _userNovels = new Dictionary<int, UserNovel>(); } return _userNovels; }
    }

    /// <summary>
    /// Leaves _user set in every case: LoadUser falls back to a new User when no save exists or it
    /// can't be read. In server mode no novels are read from disk; they arrive later in replies.
    /// </summary>
    public void Init()
    {
        if ( isInitiated )
        {
            return;
        }
        isInitiated = true;
        lastHeartCheckTime = 0;

        // CreateDirectory does nothing when the folder already exists; the folder must exist
        // before SaveUser or SaveNovel can create files in it.
        Directory.CreateDirectory( Application.persistentDataPath + "/userdata" );
        LoadUser();
        // Replaces any dictionary that the UserNovels getter made before Init, so novel records
        // come only from disk or from later replies.
        _userNovels = new Dictionary<int, UserNovel>();

        if ( TestVars.useApiServer )
        {
            return;
        }
        // Loads a saved record for each novel index the User lists; a missing or unreadable file
        // leaves that index absent, so GetNovel returns null for it unless asked to create one.
        _user.Novels.ForEach( index =>
        {
            LoadNovel( index );
        } );
    }

    /// <summary>
    /// Clears the credentials, deletes every local save and resets isInitiated so the next Init
    /// recreates the folder and starts from a new User. If Delete throws, for example when the
    /// folder does not exist, the error is logged and isInitiated keeps its value. The in-memory
    /// User is kept until that next Init.
    /// </summary>
    public void CleanUp()
    {
        try
        {
            deviceUid = null;
            sessionToken = null;
            uid = null;

            Directory.Delete( Application.persistentDataPath + "/userdata", true );
            isInitiated = false;
        }
        catch ( Exception e )
        {
            Debug.LogError( e.ToString() );
        }
    }

    /// <summary>
    /// Signs out of each social SDK and forgets the credentials in memory without calling the
    /// server; the LogoutFrom* methods are the server calls. isWithdraw selects
    /// NaverUtil.LogoutComplete instead of NaverUtil.Logout. The saved login method is removed, so
    /// GetLastLoginMethod returns None afterwards, while _user and the local saves stay as they
    /// are.
    /// </summary>
    public void Logout( bool isWithdraw = false )
    {
        deviceUid = null;
        sessionToken = null;
        uid = null;
        // Reset so the first heart check after the next login is not delayed by the 5-second
        // throttle.
        lastHeartCheckTime = 0;
        FBUtil.Logout();
        GoogleUtil.Logout();
        if ( isWithdraw )
        {
            NaverUtil.LogoutComplete();
        }
        else
        {
            NaverUtil.Logout();
        }
        ClearLoginMethod();
    }

    void Update()
    {
        // Runs every frame as a Unity message; CheckHeartCharge throttles itself.
        CheckHeartCharge();
    }

    /// <summary>
    /// Asks the server to recharge hearts when the user is below ConfigTable.MaxRechargeHeart and
    /// the charge time has come. NextHeartChargeDate is compared with DateTime.Now.Ticks, so it
    /// must hold local-time ticks, and 0 means no charge is scheduled. Example: a request made at
    /// tick T blocks further requests until T + 50,000,000 (5 s), giving the reply time to update
    /// the user before another request goes out.
    /// </summary>
    public void CheckHeartCharge()
    {
        // uid is set only by ResponseHandler, so nothing happens until a server reply has supplied
        // one.
        if ( uid == null || _user == null )
        {
            return;
        }
        long currentTime = DateTime.Now.Ticks;
        if ( lastHeartCheckTime > 0
            && ( currentTime - lastHeartCheckTime ) < HeartCheckInterval )
        {
            return;
        }
        if ( _user.Heart < ConfigTable.MaxRechargeHeart
            && _user.NextHeartChargeDate > 0
            && currentTime >= _user.NextHeartChargeDate )
        {
            // Not awaited, so the frame goes on; the timestamp is updated only when a request is
            // actually sent, so frames with nothing due don't restart the throttle.
            AutoUpdateHeart();
            lastHeartCheckTime = currentTime;
        }
    }

    public void AddUserListener( UnityAction call )
    {
        // Needs _user from Init. Listeners belong to that User object, so one added before a later
        // LoadUser is not moved to the User it creates.
        _user.UserEvent.AddListener( call );
    }

    public void RemoveUserListener( UnityAction call )
    {
        _user.UserEvent.RemoveListener( call );
    }

    /// <summary>
    /// A novelIndex of -1 means the novel that NovelLoader reports as current. GetNovel is called
    /// without creation, so if no record exists the listener is quietly not added.
    /// </summary>
    public void AddNovelListener( UnityAction call, int novelIndex = -1 )
    {
        if ( novelIndex == -1 )
        {
            novelIndex = Singleton<NovelLoader>.Instance.GetNovelIndex();
        }
        GetNovel( novelIndex )?.NovelEvent.AddListener( call );
    }

    /// <summary>
    /// Mirrors AddNovelListener; with no record for the novel, nothing is removed.
    /// </summary>
    public void RemoveNovelListener( UnityAction call, int novelIndex = -1 )
    {
        if ( novelIndex == -1 )
        {
            novelIndex = Singleton<NovelLoader>.Instance.GetNovelIndex();
        }
        GetNovel( novelIndex )?.NovelEvent.RemoveListener( call );
    }

    private string GetPath( string path )
    {
        return Application.persistentDataPath + "/userdata/" + path;
    }

    /// <summary>
    /// In server mode nothing is written and true is returned. FileMode.Create truncates an
    /// existing file, so a smaller graph leaves no old bytes behind. The FileStream is opened
    /// outside the try, so an error opening the file reaches the caller rather than returning
    /// false.
    /// </summary>
    private bool SaveUser()
    {
        if ( TestVars.useApiServer )
        {
            return true;
        }
        using ( FileStream file = new FileStream( GetPath( UserPath ), FileMode.Create ) )
        {
            try
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter
                    = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize( file, _user );
                file.Close();
            }
            catch ( Exception e )
            {
                Debug.LogError( "SaveUser " + e );
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns true for a new User when in server mode or no save exists, and false when a save
    /// exists but can't be read. In both of those fallback cases _user becomes a fresh User, and
    /// the next SaveUser overwrites the unreadable file.
    /// </summary>
    private bool LoadUser()
    {
        string path = GetPath( UserPath );
        if ( !TestVars.useApiServer && File.Exists( path ) )
        {
            try
            {
                using ( FileStream file = File.Open( path, FileMode.Open ) )
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter
                        = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    file.Position = 0;
                    _user = (User)formatter.Deserialize( file );
                    file.Close();
                    return true;
                }
            }
            catch ( Exception e )
            {
                _user = new User();
                Debug.LogError( "LoadUser " + e );
            }
            return false;
        }
        else
        {
            _user = new User();
            return true;
        }
    }

    /// <summary>
    /// Writes one file per novel, named from novel.Index; in server mode it only returns true. As
    /// in SaveUser, an error opening the file is not caught here.
    /// </summary>
    public bool SaveNovel( UserNovel novel )
    {
        if ( TestVars.useApiServer )
        {
            return true;
        }
        var novelPath = GetPath( "novel_" + novel.Index );
        using ( FileStream file = new FileStream( novelPath, FileMode.Create ) )
        {
            try
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter
                    = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                file.Position = 0;
                formatter.Serialize( file, novel );
                file.Close();
            }
            catch ( Exception e )
            {
                Debug.LogError( string.Format( "SaveNovel {0}", novel.Index ) + e );
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns false without touching the dictionary in server mode, when the file is missing or
    /// when deserialization fails; on success it replaces any existing entry for that index.
    /// </summary>
    private bool LoadNovel( int novelIndex )
    {
        var novelPath = GetPath( "novel_" + novelIndex );
        if ( !TestVars.useApiServer && File.Exists( novelPath ) )
        {
            try
            {
                using ( FileStream file = File.Open( novelPath, FileMode.Open ) )
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter
                        = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    file.Position = 0;
                    UserNovel novel = (UserNovel)formatter.Deserialize( file );
                    _userNovels[novelIndex] = novel;
                    file.Close();
                    return true;
                }
            }
            catch ( Exception e )
            {
                Debug.LogError( string.Format( "LoadNovel {0} ", novelIndex ) + e );
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Calls Init first so _userNovels exists. With createIfNull in local mode, a missing record is
    /// made and seeded from the CharacterTable data, then added to the dictionary but not saved;
    /// callers such as OpenEpisodeLocal save it. In server mode an unknown index always gives null,
    /// and ResponseHandler creates the record when a reply names it.
    /// </summary>
    public UserNovel GetNovel( int novelIndex, bool createIfNull = false )
    {
        Init();
        UserNovel novel;
        if ( !_userNovels.TryGetValue( novelIndex, out novel ) )
        {
            if ( createIfNull && !TestVars.useApiServer )
            {
                novel = new UserNovel( novelIndex );
                novel.InitByTable( Singleton<CharacterTable>.Instance.Data );
                _userNovels.Add( novelIndex, novel );
                return novel;
            }
            else
            {
                return null;
            }
        }
        else
        {
            return novel;
        }
    }

    /// <summary>
    /// "Open" here means a UserNovel record exists in memory, which is not the same as the novel
    /// list kept in User.
    /// </summary>
    public bool IsNovelOpen( int novelIndex )
    {
        Init();
        UserNovel novel = GetNovel( novelIndex );
        return novel != null;
    }

    /// <summary>
    /// False when the novel has no record; otherwise the record decides.
    /// </summary>
    public bool IsEpisodeOpen( int novelIndex, int episodeIndex )
    {
        Init();
        UserNovel novel = GetNovel( novelIndex );
        if ( novel == null )
        {
            return false;
        }
        return novel.IsEpisodeOpen( episodeIndex );
    }

    /// <summary>
    /// False when the novel has no record; otherwise the record decides whether the episode is
    /// finished.
    /// </summary>
    public bool IsEpisodeFinish( int novelIndex, int episodeIndex )
    {
        Init();
        UserNovel novel = GetNovel( novelIndex );
        if ( novel == null )
        {
            return false;
        }
        return novel.IsEpisodeFinish( episodeIndex );
    }

    /// <summary>
    /// Clears first so counts from a previous account are not kept; with no UID, or no stored JSON,
    /// the dictionary stays empty. A parse error is logged and also leaves it empty. Call this
    /// after a login has set the uid.
    /// </summary>
    public void LoadTotalLines()
    {
        novelTotalLines.Clear();
        if ( string.IsNullOrEmpty( UID ) )
        {
            return;
        }
        var jsonString = PlayerPrefs.GetString( UID + ".novelTotalLines" );
        if ( string.IsNullOrEmpty( jsonString ) )
        {
            return;
        }
        try
        {
            novelTotalLines = Newtonsoft.Json.JsonConvert.DeserializeObject< Dictionary<int, int>>( jsonString );
        }
        catch ( Exception e )
        {
            Debug.LogError( e );
        }
    }

    /// <summary>
    /// Skips unchanged values and otherwise writes the whole dictionary back as JSON. When the
    /// novel has no entry, TryGetValue leaves current at 0, so a line of 0 is not stored for it. If
    /// serializing fails, the new value is kept in memory only.
    /// </summary>
    public void SetNovelTotalLine( int novelIndex, int line )
    {
        if ( string.IsNullOrEmpty( UID ) )
        {
            return;
        }
        int current = 0;
        if ( novelTotalLines.TryGetValue( novelIndex, out current ) )
        {
            if ( current == line )
            {
                return;
            }
        }
        if ( current == line )
        {
            return;
        }

        novelTotalLines[novelIndex] = line;
        try
        {
            var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject( novelTotalLines );
            PlayerPrefs.SetString( UID + ".novelTotalLines", jsonString );
        }
        catch( Exception )
        {
            // do nothing
        }
    }

    /// <summary>
    /// Same steps as LoadTotalLines, for the read-line counts.
    /// </summary>
    public void LoadReadLines()
    {
        novelReadLines.Clear();
        if ( string.IsNullOrEmpty( UID ) )
        {
            return;
        }
        var jsonString = PlayerPrefs.GetString( UID + ".novelReadLines" );
        if ( string.IsNullOrEmpty( jsonString ) )
        {
            return;
        }
        try
        {
            novelReadLines = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<int, int>>( jsonString );
        }
        catch ( Exception e )
        {
            Debug.LogError( e );
        }
    }

    /// <summary>
    /// Same rules as SetNovelTotalLine: unchanged values and a first value of 0 are not stored, and
    /// the full dictionary is saved on each change.
    /// </summary>
    public void SetNovelReadLine( int novelIndex, int line )
    {
        if ( string.IsNullOrEmpty( UID ) )
        {
            return;
        }
        int current = 0;
        if ( novelReadLines.TryGetValue( novelIndex, out current ) )
        {
            if ( current == line )
            {
                return;
            }
        }
        if ( current == line )
        {
            return;
        }
        novelReadLines[novelIndex] = line;
        try
        {
            var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject( novelReadLines );
            PlayerPrefs.SetString( UID + ".novelReadLines", jsonString );
        }
        catch ( Exception )
        {
            // do nothing
        }
    }

    /// <summary>
    /// Percentage read, from the PlayerPrefs counters, and only for novels that have a record.
    /// Example: 37 read of 200 gives 3700 / 200 = 18.5, floored to 18; 1 of 500 gives 0.2, floored
    /// to 0 and clamped up to 1, so any reading shows at least 1%; 600 of 500 clamps to 100. A
    /// missing or zero count gives 0.
    /// </summary>
    public int GetNovelProgress( int novelIndex )
    {
        UserNovel novel = GetNovel( novelIndex );
        if ( novel == null )
        {
            return 0;
        }
        int total = 0;
        int read = 0;
        if ( novelTotalLines.TryGetValue( novelIndex, out total )
            && novelReadLines.TryGetValue( novelIndex, out read ) )
        {
            if ( total == 0 || read == 0 )
            {
                return 0;
            }
            return Mathf.Clamp( Mathf.FloorToInt( ( 100 * read ) / (float)total ), 1, 100 );
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Sets reason only on some paths: 3 when the episode is not released, 4 when its prerequisite
    /// episode is not finished (skipped when TestVars.openSecret is set), 1 when it costs diamonds,
    /// even if the user can afford them, and 2 when it costs hearts. An episode that is already
    /// open, unknown, or free leaves reason unchanged. When both prices are set, only diamonds are
    /// checked here, while OpenEpisodeLocal requires and takes both.
    /// </summary>
    public bool CanOpenEpisode( int novelIndex, int episodeIndex, ref int reason )
    {
        Init();
        // In local mode this creates an unsaved record for a novel that has none.
        UserNovel novel = GetNovel( novelIndex, true );
        // In server mode a novel with no record yet is null: none of its episodes is open or finished.
        if ( novel != null && novel.IsEpisodeOpen( episodeIndex ) )
        {
            return true;
        }
        EpisodeData data = Singleton<EpisodeTable>.Instance.Get( episodeIndex );
        if ( data == null )
        {
            return false;
        }
        if ( !data.IsReleased )
        {
            reason = 3;
            return false;
        }
        if ( data.OpenEpisode > 0
            && !TestVars.openSecret )
        {
            if ( novel == null || !novel.IsEpisodeFinish( data.OpenEpisode ) )
            {
                reason = 4;
                return false;
            }
        }
        if ( data.OpenDiamond > 0 )
        {
            reason = 1;
            return _user.Diamond >= data.OpenDiamond;
        }

        if ( data.OpenHeart > 0 )
        {
            reason = 2;
            return _user.Heart >= data.OpenHeart;
        }
        return true;
    }

    /// <summary>
    /// Adds the novel to the User's list and makes its record if needed. An episode that is already
    /// open costs nothing, but both objects are still saved. Otherwise the diamond price is taken
    /// before the heart price is checked. A missing episode or a price the user can't pay returns
    /// false before the save steps.
    /// </summary>
    bool OpenEpisodeLocal( int novelIndex, int episodeIndex )
    {
        Init();
        if ( !_user.IsOpen( novelIndex ) )
        {
            _user.OpenNovel( novelIndex );
        }
        UserNovel novel = GetNovel( novelIndex, true );
        if ( novel.IsEpisodeOpen( episodeIndex ) )
        {
        }
        else
        {
            EpisodeData data = Singleton<EpisodeTable>.Instance.Get( episodeIndex );
            if ( data == null )
            {
                return false;
            }

            if ( data.OpenDiamond > 0 )
            {
                if ( _user.Diamond >= data.OpenDiamond )
                {
                    _user.AddDiamond( -data.OpenDiamond );
                }
                else
                {
                    return false;
                }
            }

            if ( data.OpenHeart > 0 )
            {
                if ( _user.Heart >= data.OpenHeart )
                {
                    _user.AddHeart( -data.OpenHeart );
                }
                else
                {
                    return false;
                }
            }
            novel.OpenEpisode( episodeIndex );
        }
        SaveUser();
        SaveNovel( novel );
        return true;
    }

    /// <summary>
    /// Creates the record if needed, records the line on it and saves it.
    /// </summary>
    void ReadLineLocal( int novelIndex, int line )
    {
        Init();
        UserNovel novel = GetNovel( novelIndex, true );
        novel.Read( line );
        SaveNovel( novel );
    }

    /// <summary>
    /// Returns without change when the novel has no record.
    /// </summary>
    public void ResetEpisodes( int novelIndex )
    {
        UserNovel novel = GetNovel( novelIndex );
        if ( novel == null )
        {
            return;
        }
        novel.Reset();
    }

    /// <summary>
    /// The equip slot comes from the item table; an unknown item or novel is ignored.
    /// </summary>
    void EquipItemLocal( int novelIndex, int charIndex, int itemIndex )
    {
        UserNovel novel = GetNovel( novelIndex );
        if ( novel == null )
        {
            return;
        }
        ItemData data = Singleton<ItemTable>.Instance.Get( itemIndex );
        if ( data == null )
        {
            return;
        }
        novel.EquipItem( charIndex, data.Slot, itemIndex );
        SaveNovel( novel );
    }

    /// <summary>
    /// Mirrors EquipItemLocal, freeing the item's slot for that character.
    /// </summary>
    void UnEquipItemLocal( int novelIndex, int charIndex, int itemIndex )
    {
        UserNovel novel = GetNovel( novelIndex );
        if ( novel == null )
        {
            return;
        }
        ItemData data = Singleton<ItemTable>.Instance.Get( itemIndex );
        if ( data == null )
        {
            return;
        }
        novel.UnEquipItem( charIndex, data.Slot, itemIndex );
        SaveNovel( novel );
    }

    /// <summary>
    /// A price of 0 means free, so only priced items are checked against the diamond balance.
    /// </summary>
    public bool CanBuyItem( int novelIndex, ItemData itemData )
    {
        UserNovel novel = GetNovel( novelIndex );
        if ( novel == null )
        {
            return false;
        }
        if ( itemData.Price != 0 && _user.Diamond < itemData.Price )
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// isEpisode picks the heart cost of resetting one episode instead of the whole novel.
    /// </summary>
    public bool CanResetNovel( bool isEpisode )
    {
        if ( isEpisode )
        {
            return _user.Heart >= ConfigTable.ResetEpisodeHeart;
        }
        else
        {
            return _user.Heart >= ConfigTable.ResetAllHeart;
        }
    }

    /// <summary>
    /// Repeats CanBuyItem's checks with the item looked up by index, then adds the item and deducts
    /// its price (a deduction of 0 for free items) and saves both objects.
    /// </summary>
    public bool BuyItemLocal( int novelIndex, int itemIndex )
    {
        UserNovel novel = GetNovel( novelIndex );
        if ( novel == null )
        {
            return false;
        }
        ItemData data = Singleton<ItemTable>.Instance.Get( itemIndex );
        if ( data == null )
        {
            return false;
        }
        if ( data.Price != 0 && _user.Diamond < data.Price )
        {
            return false;
        }
        novel.AddItem( itemIndex );
        _user.AddDiamond( -data.Price );
        SaveUser();
        SaveNovel( novel );
        return true;
    }

    /// <summary>
    /// Not gated on mode; in server mode SaveNovel writes nothing, so the gallery entry lives only
    /// in memory.
    /// </summary>
    public void AddGallery( int novelIndex, int galleryIndex )
    {
        UserNovel novel = GetNovel( novelIndex );
        if ( novel == null )
        {
            return;
        }
        novel.AddGallery( galleryIndex );
        SaveNovel( novel );
    }

    /// <summary>
    /// amount may be negative to spend hearts; in server mode SaveUser writes nothing.
    /// </summary>
    public void AddHeartLocal( int amount )
    {
        _user.AddHeart( amount );
        SaveUser();
    }

    public void AddDiamondLocal( int amount )
    {
        _user.AddDiamond( amount );
        SaveUser();
    }

    /// <summary>
    /// Returns null in local mode. Otherwise it returns the first valid event that this user has no
    /// history for, or one that repeats and was not claimed today. Dates in RewardHistory must use
    /// the same local "yyyy-MM-dd" form for the match to work; a non-repeating event with any
    /// history is always skipped.
    /// </summary>
    public RewardEventTableData GetEventReward()
    {
        if ( !TestVars.useApiServer )
        {
            return null;
        }
        var list = Singleton<RewardEventTable>.Instance.GetValidList();
        var dayStr = DateTime.Now.ToString( "yyyy-MM-dd" );
        foreach ( var data in list )
        {
            List<string> historyList;
            if ( _user.RewardHistory.TryGetValue( data.Index, out historyList ) )
            {
                if ( !data.repeated || historyList.IndexOf( dayStr ) >= 0 )
                {
                    continue;
                }
            }
            return data;
        }
        return null;
    }

    public string UID
    {
        get { return uid; }
    }

    /// <summary>
    /// Looks first in memory, then in PlayerPrefs "duid", and only then takes
    /// SystemInfo.deviceUniqueIdentifier and stores it. Logout clears only the in-memory copy, so
    /// the stored id is reused afterwards.
    /// </summary>
    public string GetDeviceId()
    {
        if ( !string.IsNullOrEmpty( deviceUid ) )
        {
            return deviceUid;
        }
        var id = PlayerPrefs.GetString( "duid", null );
        if ( string.IsNullOrEmpty( id ) )
        {
            deviceUid = SystemInfo.deviceUniqueIdentifier;
            PlayerPrefs.SetString( "duid", deviceUid );
            Debug.Log( string.Format( "duid: {0} created", deviceUid ) );
        }
        else
        {
            deviceUid = id;
            Debug.Log( string.Format( "duid: cached {0}", deviceUid ) );
        }
        return deviceUid;
    }

    public LoginMethod GetLastLoginMethod()
    {
        // Reads the value the LoginWith* methods store on success; None when nothing is stored.
        return (LoginMethod)PlayerPrefs.GetInt( "loginMethod", (int)LoginMethod.None );
    }

    public void ClearLoginMethod()
    {
        PlayerPrefs.DeleteKey( "loginMethod" );
    }

    public JSONNode LastResponseData
    {
        get { return lastResponseData; }
    }

    public bool IsFacebookLoggined
    {
        get { return _user.FacebookLinked; }
    }

    public bool IsGoogleLoggined
    {
        get { return _user.GoogleLinked; }
    }

    public bool IsNaverLoggined
    {
        get { return _user.NaverLinked; }
    }

    public bool IsGuest
    {
        // Judged only from the linked-account flags on the User, not from curLoginMethod.
        get { return ( !IsFacebookLoggined && !IsGoogleLoggined && !IsNaverLoggined ); }
    }

    public LoginMethod GetCurLoginMethod()
    {
        return curLoginMethod;
    }

    /// <summary>
    /// Agreement counts when the value stored on the User is at least the value in ConfigTable, so
    /// raising the config value makes IsAgreeNeeded true again.
    /// </summary>
    public bool IsAgreePolicyService()
    {
        return _user.PolicyService >= Singleton<ConfigTable>.Instance.GetIntVal( "PolicyService" );
    }

    public bool IsAgreePolicyPrivacy()
    {
        return _user.PolicyPrivacy >= Singleton<ConfigTable>.Instance.GetIntVal( "PolicyPrivacy" );
    }

    public bool IsAgreePolicyPrivacyConsignment()
    {
        return _user.PolicyPrivacyConsignment >= Singleton<ConfigTable>.Instance.GetIntVal( "PolicyPrivacyConsignment" );
    }

    public bool IsAgreePolicyNightPush()
    {
        // Unlike the other policies, night push is not compared with a config value; any positive
        // value counts.
        return _user.PolicyNightPush > 0;
    }

    /// <summary>
    /// Night push is optional and not part of this test.
    /// </summary>
    public bool IsAgreeNeeded()
    {
        return !IsAgreePolicyService() || !IsAgreePolicyPrivacy() || !IsAgreePolicyPrivacyConsignment();
    }

    public void SetErrorHandler( Action<string, ErrorCode, Action> action )
    {
        onNetworkError = action;
    }

    /// <summary>
    /// onStart is called only after CallApi's loadingAfter delay; onEnd is called whenever a timer
    /// was started, even if onStart never ran.
    /// </summary>
    public void SetNetworkProgressHandler( Action onStart, Action onEnd )
    {
        onNetworkStart = onStart;
        onNetworkEnd = onEnd;
    }

    /// <summary>
    /// Turns a reply body into an ErrorCode and applies a successful reply to local state. CallApi
    /// calls it only after its server-mode check. Success needs "result" true and no
    /// TestVars.forceErrorCode; otherwise the "code" field, or the forced code, is returned.
    /// </summary>
    ErrorCode ResponseHandler( string cmd, string response, bool ignoreFail )
    {
        lastResponseData = null;
        JSONNode result = JSON.Parse( response );
        if ( result == null )
        {
            return ErrorCode.InvalidJson;
        }
        bool success = result["result"].AsBool;
        if ( success && TestVars.forceErrorCode.IntValue == 0 )
        {
            JSONNode data = result["data"];
            // With SimpleJSON a missing key compares equal to null, which makes a success reply
            // with no "data" an InvalidJson error.
            if ( data == null )
            {
                return ErrorCode.InvalidJson;
            }
            lastResponseData = data;

            // uid and sessionToken are replaced only when the reply carries them, so replies
            // without them keep the current session.
            if ( data["uid"] != null )
            {
                uid = (string)data["uid"];
            }
            if ( data["sessionToken"] != null )
            {
                sessionToken = (string)data["sessionToken"];
            }
            if ( _user.SyncWithJson( data ) )
            {
                // Notifications are rescheduled only when SyncWithJson reports a change.
                Singleton<PushManager>.Instance.HeartNotificationUpdate();
            }
            if ( data["novels"] != null )
            {
                // "novels" is an object keyed by the novel index as text; each key is read both as
                // a number for the dictionary and as a string to fetch its value.
                foreach ( JSONNode nkey in data["novels"].Keys )
                {
                    int novelIndex = nkey.AsInt;
                    string novelKey = (string)nkey;
                    JSONNode novelValue = data["novels"][novelKey];

                    // In server mode GetNovel does not create records, so a novel new to this
                    // device is made below without table seeding and is filled only by
                    // SyncWithJson.
                    UserNovel novel = GetNovel( novelIndex, true );
                    if ( novel == null )
                    {
                        novel = new UserNovel( novelIndex );
                        _userNovels.Add( novelIndex, novel );
                    }
                    novel.SyncWithJson( novelValue );
                }
            }
            return ErrorCode.Success;
        }
        else
        {
            JSONNode data = result["data"];
            if ( data != null )
            {
                lastResponseData = data;
            }
            // Any "data" on a failed reply is still exposed through LastResponseData for the
            // caller.
            ErrorCode errorCode = (ErrorCode)result["code"].AsInt;
            if ( TestVars.forceErrorCode.IntValue != 0 )
            {
                errorCode = (ErrorCode)TestVars.forceErrorCode.IntValue;
            }
            if ( ignoreFail )
            {

            }
            else if ( onNetworkError != null )
            {
                // The continuation passed here does nothing, so unlike a disconnect this does not
                // wait for the handler.
                onNetworkError.Invoke( cmd, errorCode, () => { } );
            }
            return errorCode;
        }
    }

    /// <summary>
    /// Shows the loading indicator only after loadingAfter seconds, so quick replies never show it;
    /// CallApi stops this coroutine when the reply arrives.
    /// </summary>
    IEnumerator StartTimer( float loadingAfter, Action onNetworkStart )
    {
        yield return new WaitForSeconds( loadingAfter );
        if ( onNetworkStart != null )
        {
            onNetworkStart();
        }
    }

    /// <summary>
    /// Posts paramNode as JSON to the /api/ path of GameConfig.GetPostUrl and returns the resulting
    /// ErrorCode; in local mode it returns Success without a request. The caller's paramNode is
    /// changed, since sessionToken is added to it.
    /// </summary>
    private async UniTask<ErrorCode> CallApi( string cmd, JSONNode paramNode, bool ignoreFail = false, float loadingAfter = 0f )
    {
        if ( !TestVars.useApiServer )
        {
            return ErrorCode.Success;
        }
        bool waitForConfirm = false;
        string url = GameConfig.GetPostUrl() + "/api/" + cmd;
        if ( !string.IsNullOrEmpty( sessionToken ) )
        {
            // A plain login sends no existing sessionToken; one with "setLink" does, so the link
            // applies to the signed-in account.
            if ( cmd.StartsWith( "loginWith" ) && paramNode["setLink"] == null )
            { 
                // do nothing
            }
            else
            {
                paramNode["sessionToken"] = sessionToken;
            }
        }
        string param = paramNode.ToString();
        for ( int i = 0; i < TryCount; i++ )
        {
            Debug.Log( string.Format( "Req: {0}", url ) );
            // The body given to Post is replaced just below by an UploadHandlerRaw holding the
            // UTF-8 JSON.
            using ( UnityWebRequest www = UnityWebRequest.Post( url, "POST" ) )
            {
                byte[] postBytes = System.Text.Encoding.UTF8.GetBytes( param );
                www.uploadHandler = new UploadHandlerRaw( postBytes );
                www.downloadHandler = new DownloadHandlerBuffer();
                www.SetRequestHeader( "Content-Type", "application/json" );

                var httpStart = Time.realtimeSinceStartup;
                Coroutine timerRoutine = null;
                if ( loadingAfter > 0f )
                {
                    timerRoutine = StartCoroutine( StartTimer( loadingAfter, onNetworkStart ) );
                }
                UnityWebRequest resultWww = await www.SendWebRequest();
                long httpTime = (long)( ( Time.realtimeSinceStartup - httpStart ) * 1000 );
                // onNetworkEnd runs whenever a timer was started, even if the reply came before
                // onNetworkStart fired; example: ReadLine's 5-second delay with a 300 ms reply
                // gives an end call with no start call.
                if ( timerRoutine != null )
                {
                    StopCoroutine( timerRoutine );
                    if ( onNetworkEnd != null )
                    {
                        onNetworkEnd();
                    }
                }
                // Covers only transport failures; HTTP error statuses go to the branch below.
                if ( resultWww.isNetworkError )
                {
                    Debug.LogError( string.Format( "Res: ({0}ms) {1}", httpTime, resultWww.error.ToString() ) );
                    // Silent callers and setups with no error handler get Disconnect at once.
                    if ( ignoreFail )
                    {
                        return ErrorCode.Disconnect;
                    }
                    if ( onNetworkError == null )
                    {
                        return ErrorCode.Disconnect;
                    }
                    waitForConfirm = true;
                    onNetworkError.Invoke( cmd, ErrorCode.Disconnect, () =>
                    {
                        waitForConfirm = false;
                    } );
                    // Waits until the handler calls its continuation; with TryCount at 1 the loop
                    // then ends and Fail is returned.
                    await UniTask.WaitWhile( () => waitForConfirm );
                }
                else
                {
                    try
                    {
                        var resultText = resultWww.downloadHandler.text;
                        Debug.Log( string.Format( "Res: ({0}ms) {1} {2} ", httpTime, cmd, resultWww.responseCode ) + DateTime.Now );
                        // Every status range is passed to ResponseHandler, so the body of an error
                        // reply is still read for its "code".
                        if ( 200 <= resultWww.responseCode && resultWww.responseCode < 300 )  // OK
                        {
                            return ResponseHandler( cmd, resultText, ignoreFail );
                        }
                        else if ( 500 <= resultWww.responseCode && resultWww.responseCode < 600 )   // Server Error
                        {
                            return ResponseHandler( cmd, resultText, ignoreFail );
                        }
                        else if ( 400 <= resultWww.responseCode && resultWww.responseCode < 500 )   // User Error
                        {
                            return ResponseHandler( cmd, resultText, ignoreFail );
                        }
                        else
                        {
                            return ResponseHandler( cmd, resultText, ignoreFail );
                        }
                    }
                    catch ( Exception e )
                    {
                        Debug.LogError( string.Format( "Res: {0}", e.ToString() ) );
                        return ErrorCode.InvalidJson;
                    }
                }
            }
        }
        return ErrorCode.Fail;
    }

    /// <summary>
    /// Guest and None go straight to the guest API call. For a social method, the SDK calls back
    /// with a token, a null token ends with the starting Fail result and no API call, and WaitUntil
    /// polls each frame until the callback has finished. slient is passed only to the Google SDK.
    /// An unhandled method is logged and reported as Success.
    /// </summary>
    public async UniTask<ErrorCode> Login( LoginMethod loginMethod, bool slient = false )
    {
        Debug.Log( "Login: login method " + loginMethod );
        this.curLoginMethod = loginMethod;
        ErrorCode loginResult = ErrorCode.Fail;
        if ( loginMethod == LoginMethod.Guest || loginMethod == LoginMethod.None )
        {
            this.curLoginMethod = LoginMethod.Guest;
            return await LoginWithGuest();
        }
        else if ( loginMethod == LoginMethod.Facebook )
        {
            bool loginFinish = false;
            FBUtil.Login( async ( token ) =>
            {
                if ( token == null )
                {
                    loginFinish = true;
                    return;
                }
                loginResult = await LoginWithFacebook( token );
                loginFinish = true;
            } );
            await UniTask.WaitUntil( () => loginFinish );
            return loginResult;
        }
        else if ( loginMethod == LoginMethod.Naver )
        {
            bool loginFinish = false;
            NaverUtil.Login( async ( token ) =>
            {
                if ( token == null )
                {
                    loginFinish = true;
                    return;
                }
                loginResult = await LoginWithNaver( token );
                loginFinish = true;
            } );
            await UniTask.WaitUntil( () => loginFinish );
            return loginResult;
        }
        else if ( loginMethod == LoginMethod.Google )
        {
            bool loginFinish = false;
            GoogleUtil.Login( async ( token ) =>
            {
                if ( token == null )
                {
                    loginFinish = true;
                    return;
                }
                loginResult = await LoginWithGoogle( token );
                loginFinish = true;
            }, slient );
            await UniTask.WaitUntil( () => loginFinish );
            return loginResult;
        }
        Debug.Log( "Login: unknown method " + loginMethod );
        return ErrorCode.Success;
    }

    /// <summary>
    /// Sends the device id; the login method is stored only on success, so GetLastLoginMethod
    /// returns the last method that worked.
    /// </summary>
    public async UniTask<ErrorCode> LoginWithGuest()
    {
        JSONObject param = new JSONObject();
        param["duid"] = GetDeviceId();
        var result = await CallApi( "loginWithGuest", param, false );

        // 만일 로그인에 성공했다면
        if ( ErrorCodeHelper.IsSuccess( result ) )
        {
            this.curLoginMethod = LoginMethod.Guest;
            PlayerPrefs.SetInt( "loginMethod", (int)this.curLoginMethod );
        }
        return result;
    }

    /// <summary>
    /// A loginLink other than none adds "setLink", which also makes CallApi include the current
    /// sessionToken.
    /// </summary>
    public async UniTask<ErrorCode> LoginWithFacebook( string authToken, LoginLink loginLink = LoginLink.none )
    {
        JSONObject param = new JSONObject();
        param["duid"] = GetDeviceId();
        param["authToken"] = authToken;
        param["platform"] = "Facebook";
        if ( loginLink != LoginLink.none )
        {
            param["setLink"] = loginLink.ToString();
        }
        var result = await CallApi( "loginWithSocial", param, false );

        // 만일 로그인에 성공했다면
        if ( ErrorCodeHelper.IsSuccess( result ) )
        {
            this.curLoginMethod = LoginMethod.Facebook;
            PlayerPrefs.SetInt( "loginMethod", (int)this.curLoginMethod );
        }
        return result;
    }

    /// <summary>
    /// Only the platform is sent; CallApi adds the sessionToken when one is held.
    /// </summary>
    public async UniTask<ErrorCode> LogoutFromFacebook()
    {
        JSONObject param = new JSONObject();
        param["platform"] = "Facebook";
        return await CallApi( "logoutFromSocial", param, false );
    }

    /// <summary>
    /// Same flow as LoginWithFacebook, with platform "Google".
    /// </summary>
    public async UniTask<ErrorCode> LoginWithGoogle( string authToken, LoginLink loginLink = LoginLink.none )
    {
        JSONObject param = new JSONObject();
        param["duid"] = GetDeviceId();
        param["authToken"] = authToken;
        param["platform"] = "Google";
        if ( loginLink != LoginLink.none )
        {
            param["setLink"] = loginLink.ToString();
        }
        var result = await CallApi( "loginWithSocial", param, false );

        // 만일 로그인에 성공했다면
        if ( ErrorCodeHelper.IsSuccess( result ) )
        {
            this.curLoginMethod = LoginMethod.Google;
            PlayerPrefs.SetInt( "loginMethod", (int)this.curLoginMethod );
        }
        return result;
    }

    /// <summary>
    /// Same request as LogoutFromFacebook, for Google.
    /// </summary>
    public async UniTask<ErrorCode> LogoutFromGoogle()
    {
        JSONObject param = new JSONObject();
        param["platform"] = "Google";
        return await CallApi( "logoutFromSocial", param, false );
    }

    /// <summary>
    /// Same flow as LoginWithFacebook, with platform "Naver".
    /// </summary>
    public async UniTask<ErrorCode> LoginWithNaver( string authToken, LoginLink loginLink = LoginLink.none )
    {
        JSONObject param = new JSONObject();
        param["duid"] = GetDeviceId();
        param["authToken"] = authToken;
        param["platform"] = "Naver";
        if ( loginLink != LoginLink.none )
        {
            param["setLink"] = loginLink.ToString();
        }
        var result = await CallApi( "loginWithSocial", param, false );

        // 만일 로그인에 성공했다면
        if ( ErrorCodeHelper.IsSuccess( result ) )
        {
            this.curLoginMethod = LoginMethod.Naver;
            PlayerPrefs.SetInt( "loginMethod", (int)this.curLoginMethod );
        }
        return result;
    }

    /// <summary>
    /// Same request as LogoutFromFacebook, for Naver.
    /// </summary>
    public async UniTask<ErrorCode> LogoutFromNaver()
    {
        JSONObject param = new JSONObject();
        param["platform"] = "Naver";
        return await CallApi( "logoutFromSocial", param, false );
    }

    /// <summary>
    /// The body holds only the sessionToken that CallApi adds; local credentials and saves are left
    /// as they are.
    /// </summary>
    public async UniTask<ErrorCode> WithdrawUser()
    {
        JSONObject param = new JSONObject();
        return await CallApi( "withdrawUser", param, false );
    }

    /// <summary>
    /// Local mode only adds the index to the User's list; the UserNovel record is made later by
    /// GetNovel with createIfNull.
    /// </summary>
    public async UniTask<ErrorCode> OpenNovel( int novelIndex )
    {
        if ( TestVars.useApiServer )
        {
            JSONObject param = new JSONObject();
            param["novelIndex"] = novelIndex;
            return await CallApi( "openNovel", param );
        }
        else
        {
            Init();
            _user.OpenNovel( novelIndex );
            SaveUser();
            return ErrorCode.Success;
        }
    }

    public async UniTask<ErrorCode> OpenEpisode( int novelIndex, int episodeIndex )
    {
        if ( TestVars.useApiServer )
        {
            JSONObject param = new JSONObject();
            param["novelIndex"] = novelIndex;
            param["episodeIndex"] = episodeIndex;
            return await CallApi( "openEpisode", param );
        }
        else
        {
            // Success is returned whatever OpenEpisodeLocal reports; IsEpisodeOpen tells whether
            // the episode opened.
            OpenEpisodeLocal( novelIndex, episodeIndex );
            return ErrorCode.Success;
        }
    }

    public async UniTask<ErrorCode> ReadLine( int novelIndex, int line )
    {
        if ( TestVars.useApiServer )
        {
            JSONObject param = new JSONObject();
            param["novelIndex"] = novelIndex;
            param["readLine"] = line;
            // Silent on failure (ignoreFail) and shows the loading indicator only if the reply
            // takes over 5 seconds.
            return await CallApi( "updateReadLine", param, true, 5f );
        }
        else
        {
            ReadLineLocal( novelIndex, line );
            return ErrorCode.Success;
        }
    }

    /// <summary>
    /// Needs an existing record for the novel, since novel is used without a null check. The
    /// record's LastReadSecretEpisode picks the secret-branch endpoint when it is not 0. branch and
    /// charIndex are sent only when positive. Local mode returns Fail.
    /// </summary>
    public async UniTask<ErrorCode> SelectBranch( int novelIndex, int novelGroup, int branch = 0, int charIndex = 0 )
    {
        if ( TestVars.useApiServer )
        {
            UserNovel novel = GetNovel( novelIndex );
            JSONObject param = new JSONObject();
            param["novelIndex"] = novelIndex;
            param["novelGroup"] = novelGroup;
            if ( branch > 0 )
            {
                param["branchIndex"] = branch;
            }
            if ( charIndex > 0 )
            {
                // Indexing a missing key in SimpleJSON creates the nested "equipTargetIndex"
                // object.
                param["equipTargetIndex"]["characterIndex"] = charIndex;
            }
            if ( novel.LastReadSecretEpisode == 0 )
            {
                return await CallApi( "selectBranch", param, true, 2f );
            }
            else
            {
                return await CallApi( "selectSecretBranch", param, true, 2f );
            }
        }
        else
        {
            return ErrorCode.Fail;
        }
    }

    public async UniTask<ErrorCode> EndEpisode( int novelIndex, int episodeIndex, int nextEpisode, int moveLine )
    {
        if ( TestVars.useApiServer )
        {
            JSONObject param = new JSONObject();
            param["novelIndex"] = novelIndex;
            param["episodeIndex"] = episodeIndex;
            param["nextEpisodeIndex"] = nextEpisode;
            param["moveLine"] = moveLine;
            return await CallApi( "endEpisode", param, true );
        }
        else
        {
            // Local mode makes no change for an episode end.
            return ErrorCode.Success;
        }
    }

    public async UniTask<ErrorCode> ResetEpisode( int novelIndex, int episodeIndex )
    {
        if ( TestVars.useApiServer )
        {
            JSONObject param = new JSONObject();
            param["novelIndex"] = novelIndex;
            param["episodeIndex"] = episodeIndex;
            // Shows the indicator after 0.05 s, so it appears for nearly any reply.
            return await CallApi( "resetEpisode", param, false, 0.05f );
        }
        else
        {
            return ErrorCode.Success;
        }
    }

    /// <summary>
    /// Server-only like ResetEpisode; local mode reports Success without a change.
    /// </summary>
    public async UniTask<ErrorCode> ResetNovel( int novelIndex )
    {
        if ( TestVars.useApiServer )
        {
            JSONObject param = new JSONObject();
            param["novelIndex"] = novelIndex;
            return await CallApi( "resetNovel", param, false, 0.05f );
        }
        else
        {
            return ErrorCode.Success;
        }
    }

    /// <summary>
    /// In server mode an empty name returns Fail before any request. lastFlag picks the last name
    /// over the first name. Local mode changes the record in memory only and skips a novel with no
    /// record.
    /// </summary>
    public async UniTask<ErrorCode> ChangeCharacterName( int novelIndex, int charIndex, string name, bool lastFlag )
    {
        if ( TestVars.useApiServer )
        {
            if ( string.IsNullOrEmpty( name ) ) return ErrorCode.Fail;
            JSONObject param = new JSONObject();
            param["novelIndex"] = novelIndex;
            param["characterIndex"] = charIndex;
            if ( lastFlag )
            {
                param["lastName"] = name;
            }
            else
            {
                param["firstName"] = name;
            }
            return await CallApi( "changeCharacterName", param, false );
        }
        else
        {
            if ( lastFlag )
            {
                var novel = GetNovel( novelIndex );
                if ( novel != null )
                    novel.SetCharacterLastName( charIndex, name );
            }
            else
            {
                var novel = GetNovel( novelIndex );
                if ( novel != null )
                    novel.SetCharacterFirstName( charIndex, name );
            }
            return ErrorCode.Success;
        }
    }

    /// <summary>
    /// Reports only success or failure, not the ErrorCode.
    /// </summary>
    public async UniTask<bool> RequestLoginReward()
    {
        if ( TestVars.useApiServer )
        {
            JSONObject param = new JSONObject();
            var result = await CallApi( "requestLoginReward", param );
            return ErrorCodeHelper.IsSuccess( result );
        }
        else
        {
            return true;
        }
    }

    public async UniTask<ErrorCode> RequestEventReward( string eventID )
    {
        if ( TestVars.useApiServer )
        {
            JSONObject param = new JSONObject();
            param["eventID"] = eventID;
            return await CallApi( "requestEventReward", param );
        }
        else
        {
            return ErrorCode.Success;
        }
    }

    /// <summary>
    /// Shows the indicator after 0.1 s; local mode ignores an unknown item or novel and still
    /// returns Success.
    /// </summary>
    public async UniTask<ErrorCode> EquipItem( int novelIndex, int charIndex, int itemIndex )
    {
        if ( TestVars.useApiServer )
        {
            JSONObject param = new JSONObject();
            param["novelIndex"] = novelIndex;
            param["characterIndex"] = charIndex;
            param["itemIndex"] = itemIndex;
            return await CallApi( "equipItem", param, false, 0.1f );
        }
        else
        {
            EquipItemLocal( novelIndex, charIndex, itemIndex );
            return ErrorCode.Success;
        }
    }

    public async UniTask<ErrorCode> BuyItem( int novelIndex, int itemIndex )
    {
        if ( TestVars.useApiServer )
        {
            JSONObject param = new JSONObject();
            param["novelIndex"] = novelIndex;
            param["itemIndex"] = itemIndex;
            return await CallApi( "buyItem", param );
        }
        else
        {
            // A local purchase that fails for any reason is reported as Disconnect.
            return BuyItemLocal( novelIndex, itemIndex ) ? ErrorCode.Success : ErrorCode.Disconnect;
        }
    }

    public async UniTask<ErrorCode> UnEquipItem( int novelIndex, int charIndex, int itemIndex )
    {
        if ( TestVars.useApiServer )
        {
            JSONObject param = new JSONObject();
            param["novelIndex"] = novelIndex;
            param["characterIndex"] = charIndex;
            param["itemIndex"] = itemIndex;
            return await CallApi( "unequipItem", param, false );
        }
        else
        {
            UnEquipItemLocal( novelIndex, charIndex, itemIndex );
            return ErrorCode.Success;
        }
    }

    public async UniTask<ErrorCode> AgreeToPolicies( bool policyService
        , bool policyPrivacy
        , bool policyPrivacyConsignment
        , bool policyNightPush )
    {
        if ( TestVars.useApiServer )
        {
            JSONObject param = new JSONObject();

            // Each indexer call on the missing "agreements" key builds the nested object in
            // SimpleJSON.
            param["agreements"]["PolicyService"] = policyService;
            param["agreements"]["PolicyPrivacy"] = policyPrivacy;
            param["agreements"]["PolicyPrivacyConsignment"] = policyPrivacyConsignment;
            param["agreements"]["PolicyNightPush"] = policyNightPush;
            return await CallApi( "agreeToPolicies", param );
        }
        else
        {
            _user.UpdateAgree( policyService, policyPrivacy, policyPrivacyConsignment, policyNightPush );
            SaveUser();
            return ErrorCode.Success;
        }
    }

    /// <summary>
    /// Silent on failure (ignoreFail), so the caller handles the returned code; groupIndex is sent
    /// only when positive.
    /// </summary>
    public async UniTask<ErrorCode> ConfirmGooglePurchase( string productId, string purchaseToken, int groupIndex )
    {
        Debug.Log( string.Format( "ConfirmGooglePurchase {0}", productId ) );

        if ( TestVars.useApiServer )
        {
            JSONObject param = new JSONObject();
            param["productId"] = productId;
            param["purchaseToken"] = purchaseToken;
            if ( groupIndex > 0 )
            {
                param["groupIndex"] = groupIndex;
            }
            var result = await CallApi( "confirmGooglePurchase", param, true );
            return result;
        }
        else
        {
            return ErrorCode.Success;
        }
    }

    /// <summary>
    /// Same pattern as ConfirmGooglePurchase, sending the App Store receipt instead of a purchase
    /// token.
    /// </summary>
    public async UniTask<ErrorCode> ConfirmApplePurchase( string productId, string receipt, int groupIndex )
    {
        Debug.Log( string.Format( "ConfirmApplePurchase {0}", productId ) );

        if ( TestVars.useApiServer )
        {
            JSONObject param = new JSONObject();
            param["productId"] = productId;
            param["receipt"] = receipt;
            if ( groupIndex > 0 )
            {
                param["groupIndex"] = groupIndex;
            }
            var result = await CallApi( "confirmApplePurchase", param, true );
            return result;
        }
        else
        {
            return ErrorCode.Success;
        }
    }

    /// <summary>
    /// Called from CheckHeartCharge without awaiting; it is silent on failure, and any new heart
    /// values arrive through ResponseHandler.
    /// </summary>
    public async UniTask<bool> AutoUpdateHeart()
    {
        if ( TestVars.useApiServer )
        {
            JSONObject param = new JSONObject();
            var result = await CallApi( "autoUpdateHeart", param, true );
            return ErrorCodeHelper.IsSuccess( result );
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// In server mode an empty code returns Fail before any request; failures are silent and
    /// returned as the ErrorCode.
    /// </summary>
    public async UniTask<ErrorCode> UseCoupon( string code )
    {
        if ( TestVars.useApiServer )
        {
            if ( string.IsNullOrEmpty( code ) ) return ErrorCode.Fail;
            JSONObject param = new JSONObject();
            param["couponId"] = code;
            return await CallApi( "useCoupon", param, true );
        }
        else
        {
            return ErrorCode.Success;
        }
    }
}
