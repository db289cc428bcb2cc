// Stands in for the Unity engine: SystemLanguage (the names the game maps).
namespace UnityEngine
{
    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Portuguese = 28,
        Russian = 30,
        Spanish = 34,
        Vietnamese = 39,
        Unknown = 42
    }
}
