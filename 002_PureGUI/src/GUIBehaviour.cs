/*
 * Singleton that owns every GUI form: it creates forms from prefabs by name, keeps one instance
 * per name in forms_instances and serves lookups by type name. InitializeForms is a coroutine that
 * pre-creates the forms flagged for loading. It is the only code that creates the dictionary, so
 * FindForm, FindFormsAsync and CloseAllForms assume it has already run. Forms that are missing are
 * instantiated on demand, either at once through FindForm or across frames behind the loading
 * screen through FindFormsAsync. When a form reports its own destruction, its entry is removed so
 * the next lookup builds it again.
 */
using UnityEngine;
using System.Collections;
using PureGUI;
using System.Collections.Generic;
using System;

[Serializable]
public class GUIBehaviour : MonoSingleton<GUIBehaviour>
{
    /// <summary>
    /// Inspector entry naming a form prefab and whether to create it during InitializeForms.
    /// </summary>
    [Serializable]
    public class GUIForm
    {
        [SerializeField]
        public string Name;
        [SerializeField]
        public bool InitialzeOnLoading;
    }

    // form's don't have scope, this list is used to predefine forms, so singleton structure can be ensured,
    // while also form could be instantiated in editor mode, because editor mode has huge slowdowns when form are instantiated using code.
    [SerializeField]
    public List<GUIForm> baseForms;


    /// <summary>
    /// Keyed by form name, which for on-demand lookups is the form's type name.
    /// </summary>
    [HideInInspector]
    public Dictionary<string, PureGUI.PureForm> forms_instances;

    private bool _initialized = false;

    public bool Initialized
    {
        get
        {
            return _initialized;
        }
    }

    /// <summary>
    /// Does nothing to the dictionary if it already exists; in either case it sets Initialized to
    /// true when it finishes.
    /// </summary>
    public IEnumerator InitializeForms()
    {
        zalleZo.Debug(this, "Initialzing GUIBehaviour forms");

        if (forms_instances == null)
        {
            forms_instances = new Dictionary<string, PureGUI.PureForm>();
            foreach (GUIForm form in baseForms)
            {
                // The ContainsKey check skips duplicate names in baseForms, because Dictionary.Add
                // would throw on a second insert.
                if (!forms_instances.ContainsKey(form.Name) && form.InitialzeOnLoading)
                {
                    PureForm f = InstantiateForm(form.Name);

                    // Yields after each form, spreading the instantiation cost over frames.
                    yield return null;
                }
            }
        }

        _initialized = true;
    }


    // instantiates the form from its prefab,
    // the reference is kept in forms_instances.
    private PureGUI.PureForm InstantiateForm(string baseForm)
    {
        // The prefab is found by the same name string that becomes the dictionary key.
        GameObject go = (GameObject)Instantiate(ResourcesManager.FindPrefabForForm(baseForm));
        PureForm form = go.GetComponent<PureForm>();
        // If the prefab has no PureForm, the object is still created but is not registered, and
        // the method returns null.
        if (form != null)
        {
            form.FormDestroyed += FormDestroyed;
            form.name = form.GetType().ToString();
            // New forms start hidden at both the widget and the GameObject level; callers activate
            // them when needed.
            form.Widget.Active = false;
            form.gameObject.SetActive(false);
            form.UpdateOnInitialize();                


            // Survives scene loads, so the instance stays valid as long as its dictionary entry
            // exists.
            DontDestroyOnLoad(form.gameObject);
            forms_instances.Add(baseForm, form);
        }

        return form;
    }

    // Try to find form
    public T FindForm<T>() where T : PureGUI.PureForm
    {
        return FindForm(typeof(T)) as T;
    }

    /// <summary>
    /// Loading form created on first use; it goes through InstantiateForm, so it is also registered
    /// under its type name.
    /// </summary>
    private FormLoading _formLoading;

    private void InitFormLoading()
    {
        if (_formLoading == null)
        {
            _formLoading = InstantiateForm(typeof(FormLoading).Name) as FormLoading;
        }
    }

    public void ShowLoadingWithMessage()
    {
        InitFormLoading();
        _formLoading.Widget.Active = true;
        _formLoading.LoadingMessage.Active = true;
    }

    public void HideLoadingWithMessage()
    {
        HideLoadingForm();
        HideLoadingMessage();
    }

    private void ShowLoadingForm()
    {
        InitFormLoading();
        // Only this path prepares the snapshot layer; ShowLoadingWithMessage activates the form
        // without it.
        PureCamera.SnapshotLayer.PrepareScreenForDifferedScreen();
        _formLoading.Widget.Active = true;
    }

    private void HideLoadingForm()
    {
        InitFormLoading();
        _formLoading.Widget.Active = false;
    }

    private void ShowLoadingMessage()
    {
        InitFormLoading();
        _formLoading.LoadingMessage.Active = true;
    }

    private void HideLoadingMessage()
    {
        InitFormLoading();
        _formLoading.LoadingMessage.Active = false;
    }

    /// <summary>
    /// Runs the routine as a Job and calls cb after all listed forms exist.
    /// </summary>
    public void FindFormsAsync(Type[] forms, Action cb)
    {
        Job.make(FindFormsAsyncRoutine(forms, cb));
    }

    private IEnumerator FindFormsAsyncRoutine(Type[] forms, Action cb)
    {
        List<string> newForms = new List<string>();

        for (int i = 0; i < forms.Length; i++)
        {
            if (!forms_instances.ContainsKey(forms[i].Name))
            {
                newForms.Add(forms[i].Name);
            }
        }

        if (newForms.Count > 0)
        {
            ShowLoadingForm();
            ShowLoadingMessage();

            // Waits one frame so the loading screen can draw before the instantiation loop runs in
            // one frame.
            yield return null;

            for (int i = 0; i < newForms.Count; i++)
            {
                InstantiateForm(newForms[i]);
            }
        }

        // Hides the loading UI and invokes cb even when no form was missing.
        HideLoadingWithMessage();
        if (cb != null)
        {
            cb();
        }
    }

    private PureGUI.PureForm FindForm(System.Type type)
    {
        PureForm pf;
        if (forms_instances.TryGetValue(type.Name, out pf))
        {
            return pf;
        }

        // A miss creates and registers the form immediately; it comes back hidden.
        return InstantiateForm(type.Name);
    }

    private void FormDestroyed(object sender)
    {
        var f = sender as PureForm;
        // Unsubscribes and removes the entry by the sender's type name, so later lookups recreate
        // the form.
        f.FormDestroyed -= FormDestroyed;
        forms_instances.Remove(sender.GetType().Name);
    }

    /// <summary>
    /// Only deactivates widgets; the instances stay registered and can be shown again.
    /// </summary>
    internal void CloseAllForms()
    {
        foreach (var item in forms_instances)
        {
            if (item.Value.Widget.Active == true)
            {
                item.Value.Widget.Active = false;
            }
        }
    }
}
