using System;
using Echo.Scenario;
using Echo.Scenario.InputProviders;
using BNG;
using UnityEngine;
using UnityEngine.Events;

namespace Echo.Shared.ThirdParty.VRIF
{
	public class VRIFRotaryKnobInputProvider : RotaryKnobInputProvider
	{
		[Header("References")]
		[SerializeField]
		private HingeHelper _hingeHelper;

		/// <summary>
		/// Starts at infinity so the first hinge update always passes the difference check.
		/// </summary>
		private float _previousUpdateAngle = float.PositiveInfinity;

		private bool _snapsToDegrees;
		private bool _isOverridingState;

		/// <summary>
		/// Changes smaller than this many degrees, for example 0.005, are dropped as noise.
		/// </summary>
		private const float DIFFERENCE_THRESHOLD = 0.01f;

		public override GameObject[] InputObjects => new[] { _hingeHelper.gameObject };

		public override bool IsSmooth
		{
			get
			{
				// In edit mode the helper may be unassigned or unread, so the setting is read
				// live; in play the value cached in Awake is used.
				if (!Application.isPlaying)
				{
					return _hingeHelper == null || !_hingeHelper.SnapToDegrees;
				}
	
				return !_snapsToDegrees;
			}
		}
		
		private void Awake()
		{
			_snapsToDegrees = _hingeHelper.SnapToDegrees;
		}

		/// <summary>
		/// Smooth knobs follow every hinge change; snapping knobs only follow snap changes.
		/// OnDisable picks the same event, which relies on the cached flag staying fixed.
		/// </summary>
		private void OnEnable()
		{
			if (IsSmooth)
			{
				_hingeHelper.onHingeChange.AddListener(OnHingeUpdate);
			}
			else
			{
				_hingeHelper.onHingeSnapChange.AddListener(OnHingeUpdate);
			}
		}
		
		private void OnDisable()
		{
			if (IsSmooth)
			{
				_hingeHelper.onHingeChange.RemoveListener(OnHingeUpdate);
			}
			else
			{
				_hingeHelper.onHingeSnapChange.RemoveListener(OnHingeUpdate);
			}
		}

		public override void OverrideState(float newValue)
		{
			// Only one wrap is applied: -30 becomes 330 and 400 becomes 40, but -400 stays out of
			// range.
			if (newValue < 0)
			{
				newValue += 360f;
			}
			else if (newValue > 360f)
			{
				newValue -= 360f;
			}
			
			// Marks the next hinge update as self-caused so it is not reported as physical input.
			_isOverridingState = true;
			_hingeHelper.OnSnapChange(newValue);
		}

		public override AngleSnapValue[] GetAngleSnapValues()
		{
			if (_hingeHelper == null)
			{
				return Array.Empty<AngleSnapValue>();
			}
			
			GetAnglesFromHingeJoint(out var min, out var max);
			var snapDegrees = _hingeHelper.SnapDegrees;

			// Rounded down, with one extra slot, so min is included and no angle passes max: -90
			// to 90 at 45 degrees gives 4 steps and 5 values at -90, -45, 0, 45, 90.
			var numberOfAngles = Mathf.FloorToInt((max - min) / snapDegrees);
			var snapValues = new AngleSnapValue[numberOfAngles+1];

			for (var i = 0; i <= numberOfAngles; ++i)
			{
				var id = GetSnapValueId(i);
				// When the range is not a whole number of steps, the last angle stops short of
				// max, for example 0 to 100 at 30 gives 0, 30, 60, 90.
				var angle = min + i * snapDegrees;

				snapValues[i] = new AngleSnapValue(id, angle);
			}
			
			return snapValues;
		}
		
		private void OnHingeUpdate(float newAngle)
		{
			//! Very small differences may still occur that do not correspond to an actual update we want to process or forward
			var shouldInvoke = Mathf.Abs(newAngle - _previousUpdateAngle) >= DIFFERENCE_THRESHOLD;
			
			if (shouldInvoke)
			{
				// The raw angle is stored, so the next raw angle is compared against it.
				_previousUpdateAngle = newAngle;

				// Angles are folded into -180 to 180 before reporting, so 270 becomes -90.
				if (newAngle > 180f)
				{
					newAngle -= 360f;
				}
				else if (newAngle < -180f)
				{
					newAngle += 360f;
				}
				
				//! Do not invoke the event if we are overriding the state since it prevents the asset from affecting the first updates
				if (!_isOverridingState)
				{
					InvokeOnUpdate(newAngle, ParameterInputSource.PHYSICAL);
				}
			}

			// Cleared on every update, even one below the threshold, so only the first update
			// after an override is muted.
			_isOverridingState = false;
		}
		
		private void GetAnglesFromHingeJoint(out float minAngle, out float maxAngle)
		{
			var hingeJoint = _hingeHelper.GetComponent<HingeJoint>();
			
			// A hinge with no limits, or no HingeJoint, is treated as a full turn from -180 to
			// 180.
			if (hingeJoint == null || !hingeJoint.useLimits)
			{
				minAngle = -180;
				maxAngle = 180;
				return;
			}

			var limits = hingeJoint.limits;
			minAngle = limits.min;
			maxAngle = limits.max;
		}
	}
}
