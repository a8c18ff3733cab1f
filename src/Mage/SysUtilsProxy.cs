using System.IO;
using UnityEngine;

public static class SysUtilsProxy
{
    /// <summary>
    /// Free bytes on the drive that holds persistentDataPath.
    /// </summary>
    public static long freeDiskSpace
    {
        get { return new DriveInfo(Application.persistentDataPath).AvailableFreeSpace; }
    }
}
