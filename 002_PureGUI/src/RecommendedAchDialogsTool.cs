/*
 * Shows a tutorial-style dialog for a recommended quest and, when the player confirms, points them
 * at a target object on the map. AddForm opens the tutorial form as a modal, and SetupFormTutorial
 * subscribes to its close and OK events before calling InitForm. InitForm loads the dialog config
 * for the quest Id into _params and builds the form message. OkHandler reads the same cached
 * _params to set up the view's highlight, so it relies on InitForm having found a config; without
 * one, OK only destroys the tool.
 */
using System.Collections.Generic;
using UnityEngine;

public class RecommendedAchDialogsTool : ToolBase
	{
		/// <summary>
		/// These names match the literal keys that InitForm and OkHandler read from the dialog
		/// config dictionary.
		/// </summary>
		public const string ArrowClassIdParamName = "arrow_class_id";

		public const string ArrowActionParamName = "arrow_action";

		public const string ShouldMoveToObjParamName = "move_to_obj";

		public const string MaxLevelParamName = "max_level";

		public const string ArrowFormsAndWidgetsParamName = "forms_and_widgets";

		public const string ObjCodeParamName = "obj_code";

		public const string UseHandlerParamName = "use_handler";

		public const string TextParamsMethodsParamName = "text_params_methods";

		public const string ShowOnceParamName = "show_once";

		/// <summary>
		/// Format of the PlayerPrefs key that marks a dialog as shown; InitForm builds the same key
		/// from a literal, e.g. config id 7 gives "rec_7".
		/// </summary>
		public const string PLAYER_PREFS_PREFIX = "rec_{0}";

		private QuestDetails _recommended;

		/// <summary>
		/// Static, so it outlives this tool; OkHandler sets it only when the highlighted object
		/// code resolves to an asteroid on the view.
		/// </summary>
		public static int ForceAsteroidCode;
		private Dictionary<string, object> _params;

		public RecommendedAchDialogsTool(MapView view, QuestDetails recommended) : base(view)
		{
			this.CameraCallbacksHere = true;
			this._recommended = recommended;
		}

		protected override void Initialize()
		{
		}

		protected override void UnsubscribeToEvents()
		{
		}

		public override void AddForm(string type)
		{
			if (type == typeof(UIFormTutorial).Name)
			{
				UIFormProxy formProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormTutorial));
				this.AddFormProxy(formProxy);
				this.SetupUIFormAndSetModal<UIFormTutorial>(new System.Action<UIFormProxy, UIEventArgs>(this.SetupFormTutorial), null, true, false);
				formProxy.ShowOrHide(true);
			}
		}

		private void SetupFormTutorial(UIFormProxy proxy, UIEventArgs args)
		{
			UIFormTutorial formInstance = proxy.GetFormInstance<UIFormTutorial>();
			if (formInstance != null)
			{
				base.Subscribe(formInstance.CloseEvent, new System.Action<UIEventArgs>(this.CloseHandler), true);
				base.Subscribe(formInstance.OkEvent, new System.Action<UIEventArgs>(this.OkHandler), true);
				this.InitForm();
			}
		}

		public override void AddAllForms()
		{
			this.AddForm(typeof(UIFormTutorial).Name);
		}

		public override void RemoveAllForms()
		{
			this.CloseFormProxy<UIFormTutorial>();
		}

		private void InitForm()
		{
			if (this._recommended == null)
			{
				return;
			}
			// Cached for OkHandler. A missing config leaves the form without a message, and OK
			// then just destroys the tool.
			this._params = LibProcessor.GetConfigRecAchDialogByCode(this._recommended.Id);
			if (this._params == null)
			{
				return;
			}
			this.SetupUIForm<UIFormTutorial>(delegate(UIFormProxy p, UIEventArgs a)
			{
				UIFormTutorial formInstance = p.GetFormInstance<UIFormTutorial>();
				if (formInstance != null)
				{
					formInstance.ApplyParams(this._params);
					Dictionary<string, object> configQuestByCode = LibProcessor.GetConfigQuestByCode(this._recommended.Id);
					// show_once is read from the quest config, not the dialog params; the flag is
					// stored under the dialog id, or under "-1" when the id is missing.
					if (configQuestByCode != null && (bool)configQuestByCode.GetValueOrDefault("show_once", false))
					{
						PlayerPrefsManager.SetInt(string.Format("rec_{0}", this._params.GetValueOrDefault("id", "-1").ToString()), 1);
					}
					// Each listed method is invoked with no arguments, and its results fill the
					// description placeholders in order, e.g. two methods fill {0} and {1}.
					// Without methods, the localized description gets the quest Description as
					// {0}.
					string[] array = this._params.GetValueOrDefault("text_params_methods", null) as string[];
					if (array != null && array.Length > 0)
					{
						object[] array2 = new object[array.Length];
						for (int i = 0; i < array.Length; i++)
						{
							array2[i] = this.InvokeMethodNoParamsWithReturnValue(array[i], true);
						}
						formInstance.SetMessage(L10N.Format(this._params.GetValueOrDefault("description", string.Empty).ToString(), array2));
					}
					else
					{
						formInstance.SetMessage(string.Format(L10N.GetLocalizedL10NInfo(this._params.GetValueOrDefault("description", string.Empty).ToString(), false), this._recommended.Description));
					}
				}
			}, null, false);
		}

		private void CloseHandler(UIEventArgs args)
		{
			Destroy(false);
		}

		private void OkHandler(UIEventArgs args)
		{
			MainBuilderTool mainBuilderTool = this.View.ActiveTool as MainBuilderTool;
			if (this._params == null || mainBuilderTool == null)
			{
				Destroy(false);
				return;
			}
			mainBuilderTool.RemoveChildTool(false);
			// These casts unbox, so the config must store arrow_class_id and obj_code as int and
			// move_to_obj and max_level as bool. The defaults apply only to missing keys.
			int code = (int)this._params.GetValueOrDefault("arrow_class_id", -1);
			string code2 = this._params.GetValueOrDefault("arrow_action", string.Empty).ToString();
			bool flag = (bool)this._params.GetValueOrDefault("move_to_obj", true);
			int code3 = (int)this._params.GetValueOrDefault("obj_code", -1);
			// The default is a string, so the "as" cast yields null when forms_and_widgets is
			// absent.
			Dictionary<string, object> valueOrDefault = this._params.GetValueOrDefault("forms_and_widgets", string.Empty) as Dictionary<string, object>;
			this.View.SetupHighlight(code, code2, flag, valueOrDefault, (bool)this._params.GetValueOrDefault("max_level", false), code3);
			// With a missing obj_code (-1) or a non-asteroid target, the earlier ForceAsteroidCode
			// value stays.
			if (this.View.GetAsteroidByCode(code3) != null)
			{
				RecommendedAchDialogsTool.ForceAsteroidCode = code3;
			}
			if ((bool)this._params.GetValueOrDefault("use_handler", false))
			{
				mainBuilderTool.OkFormWithParamsHandler(args);
			}
		}

		protected override void OnCloseMessage()
		{
			Destroy(false);
		}
	}
