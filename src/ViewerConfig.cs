using DG.Tweening;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 뷰어 설정값 모음
/// </summary>
public class ViewerConfig
{
    /// <summary>
    /// 밖 이미지 사이즈
    /// </summary>
    public const float OutSize = 88;

    /// <summary>
    /// 앞 이미지 사이즈
    /// </summary>
    public const float FrontSize = 88;
    
    /// <summary>
    /// 뒤 이미지 사이즈
    /// </summary>
    public const float RearSize = 86;

    /// <summary>
    /// 화면으로 들어오는 시간(초)
    /// </summary>
    public const float InMoveTime = 0.5f;

    /// <summary>
    /// 화면밖으로 나가는 시간(초)
    /// </summary>
    public const float OutMoveTime = 1f;

    /// <summary>
    /// 이미지가 화면 밖 왼쪽에 있는 위치
    /// </summary>
    public const float OutLeft = -1000f;
    
    /// <summary>
    /// 이미지가 화면 밖 오른쪽에 있는 위치
    /// </summary>
    public const float OutRight = 1000f;

    /// <summary>
    /// 이미지가 화면 왼쪽에 있는 위치
    /// </summary>
    public const float LeftPos = -180f;
    
    /// <summary>
    /// 이미지가 화면 정중앙에 있는 위치
    /// </summary>
    public const float CenterPos = 0f;

    /// <summary>
    /// 이미지가 화면 오른쪽에 있는 위치
    /// </summary>
    public const float RightPos = 180f;
}
