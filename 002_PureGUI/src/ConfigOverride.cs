/// <summary>
/// Provides a static config patch entry point whose body makes no changes.
/// </summary>
public static class ConfigOverride
{
    public static void ApplyConfigPatch()
    {
    }
}
