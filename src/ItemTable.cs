using UnityEngine;

public class ItemTable : Table<ItemTable, ItemData, int>
{
    override protected string GetFetchApi()
    {
        return "getItemList";
    }

    /// <summary>
    /// Only set rows (Slot 0) with a SubArray get indexList, parsed from comma-separated numbers.
    /// Other rows keep their deserialized value. An entry that fails to parse stays 0: "12, x,30"
    /// gives [12, 0, 30].
    /// </summary>
    protected override void DoAfterLoad()
    {
        if (Data == null) return;
        var count = Data.Length;

        for (int i = 0; i < count; i++)
        {
            var itemData = Data[i];

            if (itemData.Slot == 0)
            {
                if (!string.IsNullOrEmpty(itemData.SubArray))
                {
                    var numberStr = itemData.SubArray.Split(',');

                    itemData.indexList = new int[numberStr.Length];

                    for(int j = 0; j < numberStr.Length; j++)
                    {
                        int number;

                        if(int.TryParse(numberStr[j], out number))
                        {
                            itemData.indexList[j] = number;
                        }
                    }
                }
            }

           
        }
    }
}

[System.Serializable]
public class ItemData : IndexData<int>
{
    public int CharacterIndex;
    /*
        0	모든 캐릭터
        1	모든 주인공
        100	지호한 캐릭터
        200	성아인 캐릭터
     */

    //슬롯별로 구분하여 아이템을 구분할수 있는 구분값
    //nomal 헤어 아이템 슬롯은 100미만
    //Wear 의상 아이템 슬롯은 100이상 200미만
    //Acc 엑세서러 아이템 슬롯은 200이상
    //이들 슬롯의 숫자중에 0은 기본적으로 착용이 되지 않은 상태를 뜻함(헤어, 스킨, 엑세)
    //만약 Slot값이 0일때 SubArray 값이 있다면 SubArray에 들어가는 값은 Item의 Index값을 뜻함.
    //만약 그외의 경우 Slot값은 바로 직전에 실행된 아이템의 슬롯구분값이 들어가게 됨.(헤어 슬롯) > Slot값 1~99 > 둘중 하나라도 같다면 실행 X
    //이때 필수 아이템이면서 슬롯이 0이라면 슬로값 대신 0보다 큰 수가 Slot에 들어가 있음. (지해수 헤어 = 45)
    public int Type;

    public int Slot;

    public string SpineName;

    public string Name;

    public string Text;

    public string SubArray;

    public int[]indexList;

    public int Price;

	public int AbilityType;

	public int AbilityValue;

    public int Shop;
    /*
        0	숨김 여부 (숨김)
        1	일반(상시)
        2	한정
        3	테스트
        4	이벤트
     */

    public int Start;
    /*
        0	처음부터 보유중인 아이템
        1	구매가 필요한 아이템
        2	에피소드 클리어 시 획득
        3	포토카드 획득 시 해금(?)
     */

    public int VoicePercent;

    public int GalleryPercent;

    public string ItemImage;

    public int Order;
    //아이템 정렬 순서

    public int Sale;
    /*
        0:기본
        1:전면
        X:후면(AssetName + _후 연결해서 이펙트 추가)
     */

    public SlotType SlotType
    {
        get
        {
            return GetSlotType(Slot);
        }
    }

    /// <summary>
    /// 0 is None, 1 to 99 is Hair, and 100 to 199 is Wear. Everything else is Acc, including
    /// negatives, so -5 maps to Acc.
    /// </summary>
    public static SlotType GetSlotType(int slot)
    {
        if (slot == 0)
            return SlotType.None;
        else if (slot >= 1 && slot < 100)
            return SlotType.Hair;
        else if (slot >= 100 && slot < 200)
            return SlotType.Wear;
        else
            return SlotType.Acc;
    }

    /// <summary>
    /// True for exactly the same slots as SlotType.None, and these are the rows DoAfterLoad gives
    /// an indexList.
    /// </summary>
    public bool IsSet
    {
        get
        {
            return Slot == 0;
        }
    }
}
