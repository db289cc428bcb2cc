/// <summary>
/// Sends "clear_mode", adding "need_world" unless Feature.TutorialLessRequests() is true.
/// </summary>
public class ClearModeAciton : ActionBase
{
    public ClearModeAciton() : base(40101, -1, 1, 0)
    {
        if (!Feature.TutorialLessRequests())
            AddParameter("need_world",1);
    }

    public override string ActionName { get { return "clear_mode"; } }
}
