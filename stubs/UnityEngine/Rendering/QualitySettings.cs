// Stands in for the Unity engine: QualitySettings; it keeps the level chosen.
namespace UnityEngine
{
    public static class QualitySettings
    {
        static int s_Level;


        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_Level = index; }
    }
}
