/*
 * Sets this camera's viewport to the on-screen area of whichever setup sits on top of a stack.
 * EnableClipping pushes a setup and switches the camera on, and DisableClipping pops it. After
 * each change, and again every frame in LateUpdate, the top setup's position and Area are turned
 * into a normalized rect and applied.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace PureGUI
{
	[RequireComponent(typeof(Camera))][ExecuteInEditMode]
	[AddComponentMenu("")]
	[System.Serializable]
	public class PureCamera_Renderer3D : MonoSingleton<PureCamera_Renderer3D>
	{
		/// <summary>
		/// Stays null until Awake or the first read of InitialCameraDepth, then keeps the depth
		/// from that moment.
		/// </summary>
		private float? _initialCameraDepth;
		public float InitialCameraDepth
		{
			get
			{
				RememberInitialCamearDepth();

				return _initialCameraDepth.Value;
			}
		}

		void RememberInitialCamearDepth()
		{
			if(!_initialCameraDepth.HasValue)
				_initialCameraDepth = gameObject.GetComponent<Camera>().depth;
		}

		public float ObjectViewAngle = 60;
		public float ObjectRotationSpeed = 10;
		public float DefaultDistance = 12;

		/// <summary>
		/// Holds nested setups; only the top one decides the viewport.
		/// </summary>
		Stack<PureRenderer3DSetup> m_renderersStack = new Stack<PureRenderer3DSetup>();

		void Awake()
		{
			RememberInitialCamearDepth();
		}

		void Start()
		{
			// The camera stays off until EnableClipping is first called.
			camera.enabled = false;

			m_renderersStack.Clear();
		}

		public void UpdateRendererRect()
		{
			if(m_renderersStack.Count > 0)
			{
				PureRenderer3DSetup setup = m_renderersStack.Peek();

				if(setup != null)
				{
					SetRendererRect(ConvertRect(setup.transform.position, setup.Area));
				}
			}
		}

		public void EnableClipping(PureRenderer3DSetup setup)
		{
			camera.enabled = true;

			m_renderersStack.Push(setup);

			UpdateRendererRect();
		}

		public void DisableClipping(PureRenderer3DSetup setup)
		{
			// The camera stays on while outer setups remain on the stack after this pop.
			camera.enabled = m_renderersStack.Count > 1;

			if(m_renderersStack.Count > 0)
			{
				PureRenderer3DSetup pop_setup = m_renderersStack.Pop();
				// A mismatch only logs; the popped setup is not put back.
				if(pop_setup != setup)
					Debug.LogWarning("Pop_setup != Disable_setup   SOMTHING WRONG");
			}
			else
			{
				Debug.LogWarning("Try to pop empty stack  SOMTHING WRONG");
			}
			
			UpdateRendererRect();
		}

		/// <summary>
		/// With an 800x600 screen, AspectDPI 1 and coefficient 1, position (0,0) and rect
		/// (-100,-50,200,100) give x=300 and y=250, then (0.375, 0.417, 0.25, 0.167).
		/// </summary>
		private static Rect ConvertRect(Vector3 position, Rect rect)
		{
			float coefficient = PureCamera.Instance.OrtographicCoefficient;

			float realWidth = Screen.width / 2;
			float realHeight = Screen.height / 2;

			if(PureCamera.IsInstantiated)
			{
				position.x /= PureCamera.Instance.AspectDPI;
				position.y /= PureCamera.Instance.AspectDPI;
				
				rect.x /= PureCamera.Instance.AspectDPI;
				rect.y /= PureCamera.Instance.AspectDPI;
				rect.width /= PureCamera.Instance.AspectDPI;
				rect.height /= PureCamera.Instance.AspectDPI;
			}

			rect.x = position.x + Screen.width / 2 + rect.x;
			rect.y = Screen.height / 2 - rect.height - rect.y + position.y;


			// Scales each edge about the screen centre by 1/coefficient; with coefficient 2 on an
			// 800-wide screen, an edge at 600 moves to 500.
			rect.xMin = realWidth - (realWidth - rect.xMin) / coefficient;
			rect.xMax = realWidth - (realWidth - rect.xMax) / coefficient;

			rect.yMin = realHeight - (realHeight - rect.yMin) / coefficient;
			rect.yMax = realHeight - (realHeight - rect.yMax) / coefficient;

			// Camera.rect takes 0–1 fractions of the screen.
			Rect result = new Rect()
			{
				x = rect.x / Screen.width,
				width = rect.width / Screen.width,
				y = rect.y / Screen.height,
				height = rect.height / Screen.height
			};

			return result;
		}





		/// <summary>
		/// Keeps the viewport following a setup that moves.
		/// </summary>
		void LateUpdate()
		{
			UpdateRendererRect();
		}

		public void SetRendererRect(Rect rect)
		{
			if(camera != null)
			{
				camera.rect = rect;
			}
		}
	}
}
