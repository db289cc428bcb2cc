/*
 * An overlay that offers to skip the tutorial or to go to a social network, passing each click to
 * its callback. While enabled it listens to the snapshot layer's screenshot animation callback.
 * When a capture starts it moves the form to FormScreenshotProcessDepth and hides the main widget,
 * and afterwards it restores the depth recorded at the first capture and shows the widget again.
 * BordersAnimationRoutine moves the top and bottom borders apart symmetrically along BordersCurve.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PureGUI;

public class FormSkipTutorial : PureForm
{
	public const float DELAY_FOR_SKIP_TUTORIAL = 13.0f;

	public AnimationCurve BordersCurve;
	
	public PureWidget MainWidget;
	public PureWidget TopBorder;
	public PureWidget BottomBorder;
	public PureWidget SkipTutorialWidget;
	public PureLORLEBEXLabelWidget SkipTutorialText;

	public PureLORLEBEXLabelWidget SocialInfoText;

	public int FormScreenshotProcessDepth = 990;

	public Callback SkipClickedCallback;

	public Callback FacebookClickedCallback;

    private Job _bordersAnimationJob;
    private float _skipTutorialGroupYPosition;
    private bool _tutorGroupInitialized = false;
	/// <summary>
	/// Captured at the first snapshot event and never refreshed, so the restore uses the depth the
	/// form had at that moment.
	/// </summary>
	private int?  _formInitDepth = null;

	private bool _subscribedToScreenshotCapture = false;
	
	void onSkipClicked_PureMessage()
	{
		if (SkipClickedCallback != null)
			SkipClickedCallback();
	}
	
	void onFacebookClicked_PureMessage()
	{
		if (FacebookClickedCallback != null)
			FacebookClickedCallback();
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
        MainWidget.Active = true;
		
		SubscribeToScreenshotCapture();

		SkipTutorialText.Text = GlobalConstants.FormSkipTutorialConstants.SkipTutorial;

		SocialInfoText.Text = GlobalConstants.DialogStrings.SkipTutorAndEnterSocialNet;

    }


	protected override void OnDisable()
	{
		base.OnDisable();
		UnsubscribeFromScreenshotCapture();
	}

	private void SubscribeToScreenshotCapture()
	{
		// The flag stops repeated enables from subscribing twice, and no subscription is made if
		// the snapshot layer does not exist when the form is enabled.
		if (!_subscribedToScreenshotCapture && PureCamera.IsSnapshotLayerInstantiated)
		{
			_subscribedToScreenshotCapture = true;
			PureCamera.SnapshotLayer.OnScreenshotStartOpenEndCloseAnimationCallback += OnSnapShotHandler;
		}
	}

	private void UnsubscribeFromScreenshotCapture()
	{
		if(PureCamera.IsSnapshotLayerInstantiated)
		{
			PureCamera.SnapshotLayer.OnScreenshotStartOpenEndCloseAnimationCallback -= OnSnapShotHandler;
			_subscribedToScreenshotCapture = false;
		}
	}

	private void OnSnapShotHandler(bool m_isCapture)
	{
		ControlFormInitDepth();
				
		if (m_isCapture)
		{
			Transform.Depth = FormScreenshotProcessDepth;
			MainWidget.Active = false;
		}
		else
		{
			// ControlFormInitDepth at the top of this handler makes sure a value is stored here.
			Transform.Depth =  _formInitDepth.Value;
			MainWidget.Active = true;
		}

		Transform.UpdateTransform();
		MainWidget.Transform.UpdateTransform();
	}

	private void ControlFormInitDepth()
	{
		if(_formInitDepth == null)
		{
			_formInitDepth = Transform.Depth;
		}
	}
	
	public void StartAnimation()
	{

	}

    private IEnumerator BordersAnimationRoutine()
    {
        // Uses real time, so the animation ignores Time.timeScale. For example, a curve value of
        // 40 puts the top border at Y 40, the bottom at -40, and the skip widget 40 below its
        // stored Y.
        float started = Time.realtimeSinceStartup;

        while (Time.realtimeSinceStartup - started < BordersCurve.length)
        {
            var val = BordersCurve.Evaluate(Time.realtimeSinceStartup - started);
			
            TopBorder.Transform.Y = val;
            TopBorder.Transform.UpdateTransform();
			
            BottomBorder.Transform.Y = -val;
            BottomBorder.Transform.UpdateTransform();
			
            SkipTutorialWidget.Transform.Y = -val + _skipTutorialGroupYPosition;
            SkipTutorialWidget.Transform.UpdateTransform();

            yield return null;
        }
    }

    public void StopAnimation()
    {
        if (_bordersAnimationJob != null)
            _bordersAnimationJob.kill();
    }
}
