/*
 * Generic command whose name is given at runtime; every caller-supplied parameter is copied over
 * the base parameters, so it can overwrite keys such as "at".
 */
using System.Collections.Generic;

public class BasicAction : ActionBase
{
    string _actionName = string.Empty;

    public BasicAction(int code, int id, int state, Dictionary<string, object> params_, string actionName)
        : base(code, state, id) 
    {
        _actionName = actionName;
        if (params_ != null)
        {
            foreach (var param in params_)
            {
                AddParameter(param.Key, param.Value);
            }
        }            
    }

    public override string ActionName
    {
        get { return _actionName; }
    }
}
