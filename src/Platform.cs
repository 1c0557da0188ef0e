using UnityEngine;

public class Platform {
    public static PlatformBase current;
    public static OperatingSystem operatingSystem;

    public static bool Init(GameObject obBase, out string error) {
        operatingSystem = (System.IntPtr.Size == 8) ? OperatingSystem.Win64 : OperatingSystem.Win32;

#if UNITY_PS4
		current = obBase.AddComponent<PlatformPS4>();
#else
        current = obBase.AddComponent<PlatformSteam>();
#endif
        current.CreateAchievementCache();
        return current.Init(out error);
    }
}
