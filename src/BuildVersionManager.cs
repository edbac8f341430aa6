/*
 * Keeps Inspector-set version values on an object that persists across scene loads; Init logs the
 * full version string.
 */
using UnityEngine;

public class BuildVersionManager : Singleton<BuildVersionManager>
{
    public string _fullVersion;
    public int _androidBuildVersion;
    public int _iosBuildVersion;

    void Awake()
    {
        DontDestroyOnLoad(this);
    }

    public void Init()
    {
        Debug.Log("Version = " + Instance._fullVersion);
    }

    public void UpdateBuildVersion()
    {
    }
}
