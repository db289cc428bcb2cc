using System.Collections.Generic;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// Hover highlight of PureGUI widgets: the widget under the pointer brightens to full highlight
	/// and the ones it left fade back, at HighlightSpeed per second.
	/// </summary>
	public class PureHighlightMgr
	{
		private const string HighlightShaderName = "PureGUI/HighlightGrayscale";
		private const float HighlightSpeed = 4f;

		public bool HighlightEnable;
		public readonly int HiglightValueShaderPropID = Shader.PropertyToID("_HighlightValue");
		public readonly int GrayscaleValueShaderPropID = Shader.PropertyToID("_GrayscaleValue");

		private PureWidget m_currentHoverWidget;
		private Shader m_highlightShader;
		private readonly Dictionary<PureWidget, float> m_widgetValues = new Dictionary<PureWidget, float>();

		public Shader GetHiglightShader()
		{
			if (m_highlightShader == null)
			{
				m_highlightShader = Shader.Find(HighlightShaderName);
			}
			return m_highlightShader;
		}

		public void SetCurrentHoverWidget(PureWidget in_widget)
		{
			m_currentHoverWidget = in_widget;
		}

		public void AddWidgetForUpdateLogic(PureWidget in_widget)
		{
			if (!m_widgetValues.ContainsKey(in_widget))
			{
				m_widgetValues.Add(in_widget, 0f);
			}
		}

		public void UpdateVisual()
		{
			float step = HighlightSpeed * PureTimer.DeltaTime;
			foreach (PureWidget widget in new List<PureWidget>(m_widgetValues.Keys))
			{
				if (widget == null)
				{
					m_widgetValues.Remove(widget);
					continue;
				}
				float target = widget == m_currentHoverWidget ? 1f : 0f;
				float value = Mathf.MoveTowards(m_widgetValues[widget], target, step);
				widget.SetHighlightValueForStates(value);
				// A widget that faded out is no longer updated until it is hovered again.
				if (value == 0f && target == 0f)
				{
					m_widgetValues.Remove(widget);
				}
				else
				{
					m_widgetValues[widget] = value;
				}
			}
		}
	}
}
