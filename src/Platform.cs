using UnityEngine;

public class Platform {
    public static PlatformBase current;
    public static OperatingSystem operatingSystem;

    public static bool Init(GameObject obBase, out string error) {
        operatingSystem = (System.IntPtr.Size == 8) ? OperatingSystem.WINDOWS64 : OperatingSystem.WINDOWS32;

#if UNITY_PS4
		current = obBase.AddComponent<PlatformPS4>();
#else
        current = obBase.AddComponent<PlatformSteam>();
#endif
        current.CreateAchievementCache();
        return current.Init(out error);
    }
}
