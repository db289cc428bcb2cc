/// <summary>
/// Event args carrying two untyped objects alongside the sending form, stored as given without
/// checks.
/// </summary>
public class UIEventArgsWithTwoObj : UIEventArgs
    {
        public object param1;
        public object param2;

        public UIEventArgsWithTwoObj(UIForm sender, object param1, object param2) : base(sender)
        {
            this.param1 = param1;
            this.param2 = param2;
        }

    }
