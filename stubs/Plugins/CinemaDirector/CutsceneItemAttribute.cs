// Stands in for CinemaDirector's CutsceneItemAttribute, which files a cutscene item under a category and label.
using System;

namespace CinemaDirector
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CutsceneItemAttribute : Attribute
    {
        public CutsceneItemAttribute(string category, string label, params CutsceneItemGenre[] genres)
        {
        }
    }
}
