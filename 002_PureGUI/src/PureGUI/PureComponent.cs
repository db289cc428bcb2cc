/*
 * Base class for PureGUI components that gives cached access to sibling PureGUI components on the
 * same GameObject. Each property calls GetComponent only while its cache field compares equal to
 * null, then returns the cached reference. A missing component yields null and is searched for
 * again on the next access. Because Unity's null comparison is true for destroyed objects, a
 * destroyed cached component is also looked up again.
 */
namespace PureGUI
{
[System.Serializable]
public class PureComponent : UnityEngine.MonoBehaviour
	{
	private PureAnimation animation_;
	private PureAnimationTimer animationTimer;
	private PureAutoButton autoButton;
	private PureButton button;
	private PureCheckBox checkBox;
	private PureContent content;
	private PureForm form;
	private PureMotionBehaviour motionBehaviour;
	private PureRenderer3DSetup renderer3DSetup;
	private PureRendererConfig	rendererConfig;
	private PureScrollList scrollList;
	private PureSprite sprite;
	private PureSwitchWidget switchWidget;
	private PureTransform transform_;
	private PureWidget widget;

	public PureAnimation Animation
		{
		get
			{
			if (this.animation_ == null)
				{
				this.animation_ = this.gameObject.GetComponent<PureAnimation>();
				}
			return this.animation_;
			}
		}

	public PureAnimationTimer AnimationTimer
		{
		get
			{
			if (this.animationTimer == null)
				{
				this.animationTimer = this.gameObject.GetComponent<PureAnimationTimer>();
				}
			return this.animationTimer;
			}
		}

	public PureAutoButton AutoButton
		{
		get
			{
			if (this.autoButton == null)
				{
				this.autoButton = this.gameObject.GetComponent<PureAutoButton>();
				}
			return this.autoButton;
			}
		}

	public PureButton Button
		{
		get
			{
			if (this.button == null)
				{
				this.button = this.gameObject.GetComponent<PureButton>();
				}
			return this.button;
			}
		}

	public PureCheckBox CheckBox
		{
		get
			{
			if (this.checkBox == null)
				{
				this.checkBox = this.gameObject.GetComponent<PureCheckBox>();
				}
			return this.checkBox;
			}
		}

	public PureContent Content
		{
		get
			{
			if (this.content == null)
				{
				this.content = this.gameObject.GetComponent<PureContent>();
				}
			return this.content;
			}
		}

	public PureForm Form
		{
		get
			{
			if (this.form == null)
				{
				this.form = this.gameObject.GetComponent<PureForm>();
				}
			return this.form;
			}
		}

	public PureMotionBehaviour MotionBehaviour
		{
		get
			{
			if (this.motionBehaviour == null)
				{
				this.motionBehaviour = this.gameObject.GetComponent<PureMotionBehaviour>();
				}
			return this.motionBehaviour;
			}
		}

	/// <summary>
	/// GetComponent also finds derived types, so this can return a PureBlurRenderer3DSetup.
	/// </summary>
	public PureRenderer3DSetup Renderer3DSetup
		{
		get
			{
			if (this.renderer3DSetup == null)
				{
				this.renderer3DSetup = this.gameObject.GetComponent<PureRenderer3DSetup>();
				}
			return this.renderer3DSetup;
			}
		}
	public PureRendererConfig RendererConfig
		{
		get
			{
			if (this.rendererConfig == null)
				{
				this.rendererConfig  = this.gameObject.GetComponent<PureRendererConfig>();
				}
			return this.rendererConfig ;
			}
		}

	public PureScrollList ScrollList
		{
		get
			{
			if (this.scrollList == null)
				{
				this.scrollList = this.gameObject.GetComponent<PureScrollList>();
				}
			return this.scrollList;
			}
		}

	public PureSprite Sprite
		{
		get
			{
			if (this.sprite == null)
				{
				this.sprite = this.gameObject.GetComponent<PureSprite>();
				}
			return this.sprite;
			}
		}

	public PureSwitchWidget SwitchWidget
		{
		get
			{
			if (this.switchWidget == null)
				{
				this.switchWidget = this.gameObject.GetComponent<PureSwitchWidget>();
				}
			return this.switchWidget;
			}
		}

	/// <summary>
	/// Returns the PureGUI PureTransform component, which is not the inherited Unity transform
	/// property.
	/// </summary>
	public PureTransform Transform
		{
		get
			{
			if (this.transform_ == null)
				{
				this.transform_ = this.gameObject.GetComponent<PureTransform>();
				}
			return this.transform_;
			}
		}

	public PureWidget Widget
		{
		get
			{
			// Widget alone checks gameObject before the lookup and returns null instead of
			// searching.
			if (this.gameObject == null)
				{
				return null;
				}
			if (this.widget == null)
				{
				this.widget = this.gameObject.GetComponent<PureWidget>();
				}
			return this.widget;
			}
		}
	}
}
