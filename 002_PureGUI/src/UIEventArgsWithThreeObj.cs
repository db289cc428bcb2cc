/// <summary>
/// Event args carrying three untyped objects alongside the sending form, stored in the given order
/// without conversion or checks.
/// </summary>
public class UIEventArgsWithThreeObj : UIEventArgs
{
   
        public object param1;
        public object param2;
        public object param3;

        public UIEventArgsWithThreeObj(UIForm sender, object param1, object param2,object param3) : base(sender)
        {
            this.param1 = param1;
            this.param2 = param2;
            this.param3 = param3;
        }

}
