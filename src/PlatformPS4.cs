/// <summary>
/// Platform variant that overrides only the reported name and keeps every base default.
/// </summary>
public class PlatformPS4 : PlatformBase {

    public PlatformPS4() {
    }

    public override string GetPlatformName() {
        return "PlayStation 4";
    }
}
