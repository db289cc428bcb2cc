/*
 * Keeps one input handler per singleton. The first read of manager adds the mobile implementation
 * to the singleton's own GameObject.
 */
global using InputType = InputString.InputType;
global using eKeyboardType = InputString.InputType;
using UnityEngine;

public class InputString : MonoSingleton<InputString> 
{
    InputInterface _manager;

    public InputInterface manager 
    {
        get
        {
            if (_manager == null)
            {
                CreateManager();
            }
            
            return _manager;
        }
    }

    void CreateManager()
    {
        _manager = gameObject.AddComponent<InputImpl_Mobile>();
    }

    public enum InputType
    {
        /// <summary>
        /// PC, STANDALONE and WEB take the implicit values 2, 3 and 4.
        /// </summary>
        Mobile = 0,
        StandaloneOrEditorOrWeb = 1,
        PC,
        STANDALONE,
        WEB,
    }
}
