/*
 * Declares the int-keyed branch table, fetched through the "getBranchList" API, and its
 * serializable row type, whose public fields hold each entry's values.
 */
using System;
using UniRx.Async;

public class BranchTable : Table<BranchTable, BranchTableData, System.Int32>
{
    /// <summary>
    /// This API name is the only table-specific behaviour defined here.
    /// </summary>
    protected override string GetFetchApi()
    {
        return "getBranchList";
    }

}
    
[Serializable]
public class BranchTableData : IndexData<System.Int32> 
{
	public System.Int32 NovelGroup;
	public System.Int32 Type;
	public String Asset;
	public String Text;
	public System.Int32 Group;
	public System.Int32 GroupType;
	public System.Int32 Price;
	public System.Int32 Requirement;
	public System.Int32 TargetIndex;
	public System.Int32 Value;
	public String Cmd;
	public System.Int32 Param;
	public System.Int32 GotoIndex;
	public System.Int32 LoveTargetIndex;
	public System.Int32 LoveTargetValue;
}
