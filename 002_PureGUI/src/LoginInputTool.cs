/*
 * Runs a modal form in which the player picks a login name, checks the name with the server and
 * saves it when the server accepts it. AddForm shows the form. SetupFormLoginInput then hooks the
 * form's callbacks and the input manager's events and may prefill a name from the social account.
 * Typed text passes through OnInputStringChanged, which filters it. OK or Enter starts a short job
 * that shows a wait text. That job's completion starts the "/choose_name" request job, and
 * CheckLoginJobComplete turns the result into a message view. The two state fields `_inputState`
 * and `_checkLoginResponseState` are shared by every handler and decide which actions each handler
 * lets through.
 */
using Pathfinding.Serialization.JsonFx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections;
using UnityEngine;

public class LoginInputTool : ToolBase
{

	public LoginInputTool ( MapView view ) : base ( view )
	{
		CameraCallbacksHere = true;
	}

	protected override void Initialize ()
	{
	}

	protected override void UnsubscribeToEvents ()
	{

	}

	#region form adding / removing

	/// <summary>
	/// Any type name other than UIFormLoginInput's does nothing.
	/// </summary>
	public override void AddForm ( string type )
	{
		if ( type == typeof ( UIFormLoginInput ).Name )
		{
			UIFormProxy proxy = UIFormManager.Instance.GetFormProxy ( typeof ( UIFormLoginInput ) );
			AddFormProxy ( proxy );

			SetupUIFormAndSetModal<UIFormLoginInput>( SetupFormLoginInput );
			proxy.ShowOrHide ( true );
		}
	}

	public override void AddAllForms ()
	{
		AddForm ( typeof ( UIFormLoginInput ).Name );
	}

	/// <summary>
	/// The input manager events are only unhooked when `_input` was set, which happens only after
	/// setup found a form instance.
	/// </summary>
	public override void RemoveAllForms ()
	{
		CloseFormProxy ( GetFormProxy ( typeof ( UIFormLoginInput ) ) );
		if ( _input != null )
		{
			UnsubscribeFromInputManagerEvents ();
		}
		ClearLoginInputFormParams ();
	}

	/// <summary>
	/// If the form instance is missing, nothing is subscribed and `_loginInputForm` and `_input`
	/// stay unset. `_loginInputForm` must be assigned before the initialize call, because
	/// CheckSocialName and OnInputStringChanged write to it.
	/// </summary>
	private void SetupFormLoginInput ( UIFormProxy proxy, UIEventArgs param )
	{
		var comp = proxy.GetFormInstance<UIFormLoginInput> ();
		if ( comp == null )
		{
			return;
		}

		Subscribe ( comp.OnOkCallback, OnOkPressed );
		Subscribe ( comp.OnLaterCallback, OnLaterPressed );
		Subscribe ( comp.OnPaused, OnLoginInputFormPaused );
		Subscribe ( comp.OnInputBoxPressedCallback, OnLoginInputFormInputBoxPressed );
		Subscribe ( comp.EnterKeyPressedMessageMode, EnterKeyPressedMessageMode );

		comp.ViewMode = UIFormLoginInput.Mode.LoginInput;
		_loginInputForm = comp;
		InitializeInputLogicParamsSubscribeToManagerEventsAndStartInput ( comp );
	}

	#endregion

	#region login input form managing

	/// <summary>
	/// Chunk length in characters, used by SplitErrorResponse.
	/// </summary>
	private const int _splitErrorResponseBy = 70;

	private UIFormLoginInput _loginInputForm;
	private string _loginValue = string.Empty;
	private Job _checkLoginJob;
	private Job _showWaitMessageJob;
	private InputInterface _input;
	private InputState _inputState = InputState.none;
	private ResponseState _checkLoginResponseState = ResponseState.none;
	/// <summary>
	/// Set by the pause handler on both pause and resume. It is cleared by the next text change,
	/// and the next input completion is discarded while it is set.
	/// </summary>
	private bool _justAfterPause = false;
	private bool _hasSocialName = false;
	private bool _inputStarted = false;

	/// <summary>
	/// Returns the filtered text and also leaves it in `_loginValue`. The "type in English" hint
	/// and the OK button state are recomputed on every change.
	/// </summary>
	private string OnInputStringChanged ( string text )
	{
		MonoSingleton<TouchControl>.get.LastTouchTime = Time.realtimeSinceStartup;

		SendMobileInputStartedStatistic ();

		//We initialy just "wake it up"
		if ( _justAfterPause )
		{
			_justAfterPause = false;
		}

		// Checked on the raw text before filtering. The first run of \w characters, which can
		// include non-Latin letters, is tested for anything outside ASCII letters, digits and
		// underscore. For example, a Cyrillic word shows the hint, while "abc" does not.
		bool containsForbiddenSymb = Regex.IsMatch ( Regex.Match ( text, @"((\w+)(?=(.*?)))+" ).Value, @"[^\dA-Za-z_]" );
		text = FilterTextSymbols ( text );
		ControlOkButtonStyleByMinSymbolsCount ( text );
		Dictionary<string, object> par = new Dictionary<string, object>();
		par.Add("description", _loginValue);
		if ( containsForbiddenSymb )
		{
			par.Add("under_input_box_message", GlobalConstants.FormLoginInputConstants.TypeInEnglish);
		}
		else
		{
			par.Add("under_input_box_message", string.Empty);
		}
		_loginInputForm.ApplyParams (par);

		if ( _loginInputForm.InputMessage.GetInputState () == State.Enabled )
		{
			_loginInputForm.InputMessage.Cursor.gameObject.SetActive ( true );
		}

		return text;
	}

	/// <summary>
	/// The threshold of 3 matches CheckLoginOnMinSymbolsCount and the login_exists message: "ab"
	/// disables OK and "abc" enables it.
	/// </summary>
	private void ControlOkButtonStyleByMinSymbolsCount ( string text )
	{
		if ( text.Length >= 3 )
		{
			_loginInputForm.GoToEnabledOkButtonState ();
		}
		else
		{
			_loginInputForm.GoToDisabledOkButtonState ();
		}
	}

	/// <summary>
	/// Only acts while a check is in progress. It stores the completed text and restarts the wait
	/// job, and CreateShowWaitMessageJob releases any pending wait job first, so a repeat replaces
	/// the job instead of stacking a second one.
	/// </summary>
	private void OnInputCompleted ( string result )
	{
		if ( _justAfterPause )
		{
			_justAfterPause = false;
			return;
		}
		if ( _inputState != InputState.check_login )
		{
			return;
		}
		_loginValue = result;

		_loginInputForm.GoToDisabledOkButtonState ();
		CreateShowWaitMessageJob ();
	}

	/// <summary>
	/// Keeps ASCII letters, digits and the characters . &amp; @ $ &lt; &gt; = ^ * - + _, then cuts
	/// the result to 15 characters. For example, "john doe!" becomes "johndoe". The result
	/// overwrites `_loginValue`.
	/// </summary>
	private string FilterTextSymbols ( string text )
	{
		_loginValue = text;
		_loginValue = Regex.Replace ( _loginValue, @"[^A-Za-z\d\.&\@\$\<\>\=\^\*\-\+_]", string.Empty );
		if ( _loginValue.Length > 15 )
		{
			_loginValue = _loginValue.Substring ( 0, 15 );
		}

		return _loginValue;
	}

	/// <summary>
	/// Returns false for an empty value and for values shorter than 3 characters.
	/// </summary>
	private bool CheckLoginOnMinSymbolsCount ()
	{
		if ( _loginValue.Length < 3 )
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// The response state is set to wait before the job starts, so the pause and input-box handlers
	/// refuse to restart input while the check is pending.
	/// </summary>
	private void CreateShowWaitMessageJob ()
	{
		_checkLoginResponseState = ResponseState.wait;
		ReleaseShowWaitMessageJob ();

		_showWaitMessageJob = new Job ( ShowWaitMessage (), true );
		_showWaitMessageJob.jobComplete += ShowWaitMessageJobComplete;
	}

	/// <summary>
	/// Waits one frame, applies the wait texts, then waits one more frame. The job then completes
	/// and triggers the request, so the wait prompt is already applied when the request starts.
	/// </summary>
	private IEnumerator ShowWaitMessage ()
	{
		yield return null;

		Dictionary<string, object> res = new Dictionary<string, object>();
		res.Add( "description", string.Empty);
		res.Add( "prompt", GlobalConstants.FormLoginInputConstants.WaitMessage);
		res.Add( "info_message", string.Empty);
		_loginInputForm.ApplyParams ( res );

		yield return null;
	}

	/// <summary>
	/// The completion flag is ignored. The request uses whatever `_loginValue` holds at this
	/// moment.
	/// </summary>
	private void ShowWaitMessageJobComplete ( bool complete )
	{
		ReleaseShowWaitMessageJob ();
		CreateCheckLoginJob ( _loginValue );
	}

	/// <summary>
	/// The completion handler is detached before the kill, so the discarded job no longer calls
	/// back into this tool.
	/// </summary>
	private void ReleaseShowWaitMessageJob ()
	{
		if ( _showWaitMessageJob != null )
		{
			_showWaitMessageJob.jobComplete -= ShowWaitMessageJobComplete;
		}
		JobHelper.kill_job ( _showWaitMessageJob );
		_showWaitMessageJob = null;
	}

	/// <summary>
	/// GetRequestJSON resets the response state to none while the request arguments are built. The
	/// callback compares the result case-insensitively: "true" gives success, "false" gives
	/// login_exists, and anything else gives error. A transport error is logged and also gives
	/// error. If the callback never runs, the state stays none and the completion handler shows the
	/// unknown-error message.
	/// </summary>
	private void CreateCheckLoginJob ( string login )
	{
		ReleaseCheckLoginJob ();

		_checkLoginJob = new Job ( MonoSingleton<SyncQueue>.get.requestRoute ( "/choose_name", GetRequestJSON ( login ), ( response_error, response_text ) =>
		  {
			  if ( string.IsNullOrEmpty ( response_error ) )
			  {
				  ContainsNameRequest result = JsonReader.Deserialize<ContainsNameRequest>( response_text);
				  if ( result.result.ToLower () == "true" )
				  {
					  _checkLoginResponseState = ResponseState.success;
				  }
				  else if ( result.result.ToLower () == "false" )
				  {
					  _checkLoginResponseState = ResponseState.login_exists;
				  }
				  else
				  {
					  _checkLoginResponseState = ResponseState.error;
				  }
			  }
			  else
			  {
				  zalleZo.Error ( this, "Error checking Login: " + response_error + ";" + response_text );
				  _checkLoginResponseState = ResponseState.error;
			  }
		  }, false
		 ), true );

		_checkLoginJob.jobComplete += CheckLoginJobComplete;
	}

	private void ReleaseCheckLoginJob ()
	{
		if ( _checkLoginJob != null )
		{
			_checkLoginJob.jobComplete -= CheckLoginJobComplete;
		}
		JobHelper.kill_job ( _checkLoginJob );
		_checkLoginJob = null;
	}

	/// <summary>
	/// Every branch switches the form to a message view and sets view_message, so the next OK goes
	/// down the view_message path of OnOkPressed. Only success keeps its state, and login_exists is
	/// collapsed to error. The prompt is reset to the default text first.
	/// </summary>
	private void CheckLoginJobComplete ( bool complete )
	{
		ReleaseCheckLoginJob ();
		if ( _loginInputForm == null )
		{
			return;
		}
		Dictionary<string, object> res = null;

		_prompt = GlobalConstants.FormLoginInputConstants.PromptText;

		switch ( _checkLoginResponseState )
		{
			case ResponseState.none:
				_loginInputForm.ViewMode = UIFormLoginInput.Mode.MessageBoxError;
				_checkLoginResponseState = LoginInputTool.ResponseState.error;
				_inputState = InputState.view_message;

				res = new Dictionary<string, object>();
				res.Add( "title", GlobalConstants.FormLoginInputConstants.ErrorTitle);
				res.Add( "description", string.Empty);
				res.Add( "info_message", GlobalConstants.FormLoginInputConstants.ErrorUnknownError);
				res.Add( "prompt", _prompt );

				_loginInputForm.ApplyParams ( res );
				break;
			
			case ResponseState.success:
				_loginInputForm.ViewMode = UIFormLoginInput.Mode.MessageBox;
				_checkLoginResponseState = LoginInputTool.ResponseState.success;
				_inputState = InputState.view_message;

				res = new Dictionary<string, object>();
				res.Add( "title", GlobalConstants.FormLoginInputConstants.SuccessTitle);
				res.Add( "description", string.Empty);
				res.Add( "info_message", string.Format (GlobalConstants.FormLoginInputConstants.LoginWasSuccessfulyAccepted, _loginValue));
				res.Add( "prompt", _prompt);

				_loginInputForm.ApplyParams ( res );
				break;
			
			case ResponseState.login_exists:
				_loginInputForm.ViewMode = UIFormLoginInput.Mode.MessageBoxError;
				_checkLoginResponseState = LoginInputTool.ResponseState.error;
				_inputState = InputState.view_message;

				res = new Dictionary<string, object>();
				res.Add( "title", GlobalConstants.FormLoginInputConstants.ChooseAnotherLoginTitle);
				res.Add( "description", string.Empty);
				// For an empty value or one shorter than 3 characters, the minimum-length message
				// formatted with 3 is shown instead of "already exists". For example, "ab" gets
				// the minimum-length text.
				string additionalMSG = !string.IsNullOrEmpty ( _loginValue ) && _loginValue.Length >= 3 ? string.Format ( GlobalConstants.FormLoginInputConstants.ErrorLoginAlreadyExists, _loginValue ) : L10N.Format ( GlobalConstants.FormLoginInputConstants.ErrorLessThenMinSymbolsCount, 3 );
				res.Add( "info_message", additionalMSG);
				res.Add( "prompt", _prompt);

				_loginInputForm.ApplyParams ( res );
				break;
			
			case ResponseState.error:
				_loginInputForm.ViewMode = UIFormLoginInput.Mode.MessageBoxError;
				_checkLoginResponseState = LoginInputTool.ResponseState.error;
				_inputState = InputState.view_message;

				res = new Dictionary<string, object>();
				res.Add( "title", GlobalConstants.FormLoginInputConstants.ErrorTitle);
				res.Add( "description", string.Empty);
				res.Add( "info_message", GlobalConstants.FormLoginInputConstants.ConnectionLostError);
				res.Add( "prompt", _prompt);

				_loginInputForm.ApplyParams ( res );
				break;
		}
	}

	/// <summary>
	/// Has a side effect: it resets the response state to none, so a stale result cannot survive
	/// into a new request.
	/// </summary>
	private string GetRequestJSON ( string name )
	{
		_checkLoginResponseState = ResponseState.none;

		ContainsNameRequest req = new ContainsNameRequest();
		req.uid = MonoSingleton<UserInfo>.get.uniqueIdentifier;
		req.name = name;

		return JsonWriter.Serialize( req);
	}

	/// <summary>
	/// The same shape serves the request, which fills uid and name, and the response, which is read
	/// for result. It is serialized with JsonFx.
	/// </summary>
	private class ContainsNameRequest
	{
		public string uid;
		public string name;
		public string result;
	}

	/// <summary>
	/// Breaks the text into matches of up to 70 characters but keeps only the first one, because
	/// the loop breaks after the first iteration. " ..." is appended when the regex produced more
	/// than one match.
	/// </summary>
	private string SplitErrorResponse ( string response_error )
	{
		string result = string.Empty;
		MatchCollection matches = Regex.Matches ( response_error, @"(.{0," + _splitErrorResponseBy.ToString () + "})" );
		for ( int i = 0; i < matches.Count; i++ )
		{
			result += matches[ i ].Value;
			if ( ( i + 1 ) == 1 )
			{
				if ( matches.Count > 1 )
				{
					result += " ...";
				}
				break;
			}
			else
			{
				result += "\n";
			}
		}

		return result;
	}

	/// <summary>
	/// Spaces become underscores, and the name must then be at least 3 ASCII letters, digits,
	/// underscores or hyphens, otherwise the result is empty. For example, "John Doe" gives
	/// "John_Doe" and "Jo" gives an empty string.
	/// </summary>
	private string CheckAllowableName ( string name )
	{
		name = name.Replace ( " ", "_" );
		zalleZo.Debug ( this, "Name: " + name );
		if ( Regex.IsMatch ( name, @"^[\dA-Za-z_\-]{3,}$" ) )
		{
			return name;
		}
		return string.Empty;
	}

	/// <summary>
	/// Runs only when the social user passes has_gc and nothing has been typed yet. Calling
	/// OnInputStringChanged filters the name into `_loginValue` and updates the OK button. Setting
	/// `_prompt` to that value lets the input-box handler later recognise an untouched prefill.
	/// </summary>
	private void CheckSocialName ()
	{
		_prompt = GlobalConstants.FormLoginInputConstants.PromptText;
		if ( MonoSingleton<SocialAPI>.get.SocialUser.has_gc () && string.IsNullOrEmpty ( _loginValue ) )
		{
			_hasSocialName = true;
			_loginValue = CheckAllowableName ( MonoSingleton<SocialAPI>.get.SocialUser.gc_name );
			OnInputStringChanged ( _loginValue );
			if(!string.IsNullOrEmpty( _loginValue))
			{
				_prompt = _loginValue;
			}
		}
		Dictionary<string, object> par = new Dictionary<string, object>();
		par.Add("prompt", _prompt);
		_loginInputForm.ApplyParams ( par );
	}

	/// <summary>
	/// CheckSocialName comes last because it needs both `_loginInputForm` and the subscribed
	/// `_input` in place.
	/// </summary>
	private void InitializeInputLogicParamsSubscribeToManagerEventsAndStartInput ( UIFormLoginInput from )
	{
		if ( from == null )
		{
			return;
		}

		_input = from.InputMessage.Manager;
		SubscribeToInputManagerEvents ();

		Dictionary<string, object> res = new Dictionary<string, object>();
		res.Add( "title", GlobalConstants.FormLoginInputConstants.Title);
		res.Add( "description", _loginValue);
		res.Add( "info_message", string.Empty);
		res.Add( "under_input_box_message", string.Empty);
		res.Add( "input_on_enable", true);

		from.ApplyParams ( res );
		from.InputMessage.SubscribeToInputStringChangedEvent = false;

		from.ControlInitialVisualElementsStates ( _input.GetInputType () );

		CheckSocialName ();
	}

	private void SubscribeToInputManagerEvents ()
	{
		_input.InputStringChanged += OnInputStringChanged;
		_input.InputCompleted += OnInputCompleted;
		_input.InputCompletedByEnterKey += OnEnterPressedInInputProcess;
		_input.EnterKeyPressed += OnEnterKeyPressed;
	}

	/// <summary>
	/// Dereferences `_input`, so callers must make sure it was set.
	/// </summary>
	private void UnsubscribeFromInputManagerEvents ()
	{
		_input.InputStringChanged -= OnInputStringChanged;
		_input.InputCompleted -= OnInputCompleted;
		_input.InputCompletedByEnterKey -= OnEnterPressedInInputProcess;
		_input.EnterKeyPressed -= OnEnterKeyPressed;
	}

	/// <summary>
	/// Ignored while a check is in flight. Otherwise an Enter that finishes input acts like
	/// pressing OK.
	/// </summary>
	private string OnEnterPressedInInputProcess ( string text, bool enterKeyPressedEmulation )
	{
		if ( _inputState == InputState.check_login )
		{
			return text;
		}

		_justAfterPause = false;

		OnOkPressed ( null );

		return text;
	}

	/// <summary>
	/// Acts only while a result message is shown, and only for the StandaloneOrEditorOrWeb input
	/// type, where Enter then dismisses the message.
	/// </summary>
	private void OnEnterKeyPressed ()
	{
		if ( _inputState != InputState.view_message )
		{
			return;
		}

		if ( _input.GetInputType () != InputType.StandaloneOrEditorOrWeb )
		{
			return;
		}

		OnOkPressed ( null );
	}

	/// <summary>
	/// Works as a state machine. In check_login it returns at once, which blocks duplicate
	/// requests. In none it stops input and starts the check. In view_message it either finishes
	/// with success through Destroy, which saves the name, or returns to input and keeps the
	/// previous value. In the success state it does nothing. After returning to input, OK stays
	/// disabled until the text changes again.
	/// </summary>
	private void OnOkPressed ( UIEventArgs args )
	{
		if ( _inputState == InputState.check_login )
		{
			return;
		}

		if ( _inputState == InputState.none )
		{
			_justAfterPause = false;
			_inputState = InputState.check_login;
			_loginInputForm.InputMessage.StopManually ();
			_loginInputForm.GoToDisabledOkButtonState ();
			CreateShowWaitMessageJob ();
		}
		else if ( _inputState == InputState.view_message )
		{
			if ( _checkLoginResponseState == ResponseState.success )
			{
				_inputState = InputState.success;
				Destroy ( false );
			}
			else
			{
				_inputState = InputState.none;

				_loginInputForm.ViewMode = UIFormLoginInput.Mode.LoginInput;
				Dictionary<string, object> par = new Dictionary<string, object>();
				par.Add("title", GlobalConstants.FormLoginInputConstants.Title);
				par.Add("description", _loginValue);
				par.Add("info_message", string.Empty);
				par.Add("under_input_box_message", string.Empty);

				_loginInputForm.ApplyParams ( par );

				_loginInputForm.GoToDisabledOkButtonState ();
				_loginInputForm.InputMessage.BeginInput ();
			}
		}
	}

	/// <summary>
	/// Resets all shared state. Input is only broken when `_input` was set by setup.
	/// </summary>
	private void ClearLoginInputFormParams ( bool stopManager = true )
	{
		_justAfterPause = false;

		_loginValue = string.Empty;
		_inputState = InputState.none;
		_checkLoginResponseState = ResponseState.none;

		if ( stopManager && _input != null )
		{
			_loginInputForm.InputMessage.BreakInput ( true );
		}
	}

	/// <summary>
	/// Closing without a successful check makes Destroy send the "not input" statistic.
	/// </summary>
	void OnLaterPressed ( UIEventArgs args )
	{
		Destroy ( false );
	}

	/// <summary>
	/// A missing bool parameter is ignored. On resume, input restarts only when no check is pending
	/// or accepted and no message is shown.
	/// </summary>
	private void OnLoginInputFormPaused ( UIEventArgs args )
	{
		bool parPaused;
		if ( !UIEventArgsWithObj.GetParamBool ( args, out parPaused ) )
		{
			return;
		}

		_justAfterPause = true;
		if ( parPaused )
		{
			return;
		}

		if ( _checkLoginResponseState == ResponseState.success || _checkLoginResponseState == ResponseState.wait || _inputState == InputState.check_login || _inputState == InputState.view_message )
		{
			return;
		}

		Dictionary<string, object> par = new Dictionary<string, object>();
		par.Add("description", _loginValue);
		_loginInputForm.ApplyParams ( par );
		_loginInputForm.InputMessage.BeginInput ();
	}

	private void EnterKeyPressedMessageMode ( UIEventArgs args )
	{
		OnOkPressed ( null );
	}

	private string _prompt = string.Empty;
	/// <summary>
	/// The sound plays on every press, even when the guards below return.
	/// </summary>
	private void OnLoginInputFormInputBoxPressed ( UIEventArgs args )
	{
		MapView.PlaySound2D ( "gui", "text_output" );

		if ( _loginInputForm.InputMessage.GetInputState () == State.Enabled )
		{
			return;
		}

		if ( _checkLoginResponseState == ResponseState.success || _checkLoginResponseState == ResponseState.wait || _inputState == InputState.check_login || _inputState == InputState.view_message )
		{
			return;
		}

		// An untouched social prefill is cleared on the first tap, so the player types from an
		// empty box with the default prompt.
		if ( _hasSocialName && _loginValue == _prompt )
		{
			_loginValue = string.Empty;
			OnInputStringChanged ( _loginValue );
			_prompt = GlobalConstants.FormLoginInputConstants.PromptText;
		}

		Dictionary<string, object> par = new Dictionary<string, object>();
		par.Add("description", _loginValue);
		par.Add("prompt", _prompt);
		_loginInputForm.ApplyParams ( par );
		_loginInputForm.InputMessage.BeginInput ();
	}

	/// <summary>
	/// The `_isDestroying` guard makes a repeat call return at once. Jobs are killed and their
	/// handlers detached before anything else. When the builder view is itself being destroyed, the
	/// name is not saved and no statistic is sent. Otherwise a success with a non-empty name
	/// updates the user name, the player form and the view; any other outcome sends the "not input"
	/// statistic.
	/// </summary>
	public override void Destroy ( bool stopAllJobs = false )
	{
		if ( _isDestroying )
		{
			return;
		}

		JobHelper.kill_job ( _checkLoginJob );
		ReleaseCheckLoginJob ();
		JobHelper.kill_job ( _showWaitMessageJob );
		ReleaseShowWaitMessageJob ();

		BuilderMapView builderMapView = View as BuilderMapView;
		if ( builderMapView != null && builderMapView.Destroying )
		{
			base.Destroy ( stopAllJobs );
			return;
		}

		if ( _checkLoginResponseState == ResponseState.success && !string.IsNullOrEmpty ( _loginValue ) )
		{
			MonoSingleton<UserInfo>.get.userName = _loginValue;

			MainBuilderTool builder = View.ActiveTool as MainBuilderTool;
			if ( builder != null )
			{
				builder.UpdateFormPlayerPlayerName ();
			}

			BuilderMapView bview = View as BuilderMapView;
			if ( bview != null )
			{
				bview.CheckHasName ();
			}

			MonoSingleton<StatUtils>.get.sendLoginInputCompletedSuccessfuly ();
		}
		else
		{
			MonoSingleton<StatUtils>.get.sendLoginInputHasNotBeenInputed ();
		}

		base.Destroy ( stopAllJobs );
	}

	/// <summary>
	/// Sends the statistic at most once per tool instance, because ClearLoginInputFormParams does
	/// not reset the flag.
	/// </summary>
	private void SendMobileInputStartedStatistic ()
	{
		if ( !_inputStarted )
		{
			MonoSingleton<StatUtils>.get.sendLoginInputStarted ();
			_inputStarted = true;
		}
	}

	#endregion

	/// <summary>
	/// none means typing, check_login means a check is in progress, view_message means a result is
	/// shown, and success means the name was accepted and the tool is closing.
	/// </summary>
	private enum InputState
	{
		none,
		check_login,
		success,
		view_message
	}

	/// <summary>
	/// none is set when a request is built, and wait is set while the wait job is pending. The
	/// other values come from the server callback.
	/// </summary>
	private enum ResponseState
	{
		none,
		wait,
		success,
		login_exists,
		error
	}
}
