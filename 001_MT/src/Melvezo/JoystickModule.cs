/*
 * Turns joystick axes and buttons into messages sent through GameSystem.Dispatch, and tracks
 * whether any controller is attached. Each update first rechecks the connection when the tracker's
 * interval is over, then does nothing more while disconnected. Axes are read first. An axis
 * outside its dead zone sends its rescaled value and can mark a mapped button as pressed for this
 * update. Buttons are then checked for presses and releases, driven by a key code or by such a
 * redirect, and each JoystickButton is dispatched at most once per update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Melvezo
{
	public class JoystickModule : Module
	{
		public class Connected : MessageBase {}
		public class Disconnected : MessageBase {}
		public class ButtonDowned : MessageBase {}
		public class ButtonUpped : MessageBase {}
		public class AxisInputted : MessageBase
		{
			public float Value;
		}

		public class AxisInfo
		{
			public JoystickAxisRaw AxisRaw;
			public JoystickAxis Axis;
			public object Filter;
			public JoystickButton PositiveButton;
			public JoystickButton NegativeButton;
			public float DeadZone;
			public float Value;
		}


		public bool IsConnected { get; private set; }
		public bool AutoCheckController = true;

		public const float DEAD_ZONE_DEFAULT = 0.19f;


		private TimeTracker connectedCheckTracker;
		private List<ButtonInfo> buttonInfos = new List<ButtonInfo>();
		private List<JoystickButton> redirectButtons = new List<JoystickButton>(); // Axis input redirect to the button
		private List<JoystickButton> processedButtons = new List<JoystickButton>(); // To prevent duplicated dispatch. 
		private List<AxisInfo> axisInfos = new List<AxisInfo>();
		private ButtonDowned buttonDownedMsg = new ButtonDowned();
		private ButtonUpped buttonUppedMsg = new ButtonUpped();
		private AxisInputted axisInputtedMsg = new AxisInputted();


		public override void OnRegistered()
		{
			// Update reads this tracker, so the module depends on OnRegistered running first, as
			// ModuleManager.Add does.
			connectedCheckTracker = TimeTracker.Create(1, ClockType.DateTime);
		}

		public override void Update()
		{
			if (AutoCheckController && connectedCheckTracker.IsIntervalOver)
			{
				CheckControllerConnected();
				connectedCheckTracker.Reset();
			}

			if (!IsConnected)
				return;

			// Cleared on each update, so a redirect lasts only while its axis stays outside the
			// dead zone.
			redirectButtons.Clear();

			// AXIS CHECK
			for (int i = 0; i < axisInfos.Count; i++)
			{
				AxisInfo info = axisInfos[i];

				// The raw enum name is used as the Unity input axis name, and None always reads as
				// zero.
				float value = info.AxisRaw == JoystickAxisRaw.None ? 0f : Input.GetAxis(info.AxisRaw.ToString());
				bool isPositive = (value >= 0f);
				float valueAbs = Mathf.Abs(value);

				// A reading equal to the dead zone counts as rest: the stored value is zeroed, no
				// message is sent and no button is redirected.
				if (valueAbs <= info.DeadZone)
				{
					info.Value = 0f;
					continue;
				}
				else
				{
					// Change ranges from 0.x ~ 1.0 to 0 ~ 1.0
					value = Number.Proportion(info.DeadZone, valueAbs, 1f, 0f, 1f);
					// The rescale works on the magnitude, so the sign is restored here.
					value *= isPositive ? 1 : -1;

					info.Value = value;
					axisInputtedMsg.Value = value;
					GameSystem.Dispatch(axisInputtedMsg, info.Filter);
				}

				if (isPositive && info.PositiveButton != JoystickButton.None)
					redirectButtons.AddIfNotExist(info.PositiveButton);
				else if (!isPositive && info.NegativeButton != JoystickButton.None)
					redirectButtons.AddIfNotExist(info.NegativeButton);
			}

			processedButtons.Clear();

			// GET CHECK
			for (int i = 0; i < buttonInfos.Count; i++)
			{
				ButtonInfo info = buttonInfos[i];

				// The processedButtons check lets several key codes mapped to one JoystickButton
				// all set IsDown, while only the first of them sends ButtonDowned.
				if (!info.IsDown)
				{
					if (Input.GetKey(info.Code) || redirectButtons.Contains(info.Button))
					{
						info.IsDown = true;
						if (!processedButtons.Contains(info.Button))
						{
							GameSystem.Dispatch(buttonDownedMsg, info.Filter);
							processedButtons.Add(info.Button);
						}
					}
				}
			}

			// GET KEY UP CHECK
			for (int i = 0; i < buttonInfos.Count; i++)
			{
				ButtonInfo info = buttonInfos[i];

				// A mapping stays down while its key or a redirect holds it. processedButtons is
				// shared with the press loop, so if a button was dispatched as pressed this
				// update, another of its mappings sends no release in the same update.
				if (info.IsDown && !Input.GetKey(info.Code) && !redirectButtons.Contains(info.Button))
				{
					info.IsDown = false;
					if (!processedButtons.Contains(info.Button))
					{
						GameSystem.Dispatch(buttonUppedMsg, info.Filter);
						processedButtons.Add(info.Button);
					}
				}
			}
		}

		/// <summary>
		/// Only the exact code and button pair is rejected as a duplicate, so one button can be
		/// bound to several key codes.
		/// </summary>
		public bool RegisterButton(KeyCode code, JoystickButton button)
		{
			ButtonInfo info = FindButtonMapping(code, button);
			if (info != null)
				return false;

			info = new ButtonInfo();
			info.Code = code;
			info.Button = button;
			info.Filter = button;
			buttonInfos.Add(info);
			return true;
		}

		public bool UnregisterButton(KeyCode code, JoystickButton button)
		{
			for (int i = 0; i < buttonInfos.Count; i++)
			{
				ButtonInfo info = buttonInfos[i];
				if (info.Code == code && info.Button == button)
				{
					buttonInfos.RemoveAt(i);
					return true;
				}
			}
			return false;
		}

		public bool RegisterAxis(JoystickAxisRaw axisRaw, JoystickAxis axis, JoystickButton positive = JoystickButton.None, 
			JoystickButton negative = JoystickButton.None, float deadZone = DEAD_ZONE_DEFAULT)
		{
			// Only one entry is allowed per named axis. Axis None may appear several times as long
			// as its raw axis differs.
			AxisInfo axisInfo = FindAxis(axis);
			if (axisInfo != null && axis != JoystickAxis.None)
			{
				Debug.LogWarningFormat("Already registered button. {0} {1}", axisRaw, axis);
				return false;
			}

			axisInfo = FindAxisMapping(axisRaw, axis);
			if (axisInfo != null)
				return false;

			axisInfo = new AxisInfo();
			axisInfo.AxisRaw = axisRaw;
			axisInfo.Axis = axis;
			axisInfo.Filter = axis;
			axisInfo.PositiveButton = positive;
			axisInfo.NegativeButton = negative;
			axisInfo.DeadZone = deadZone;
			axisInfos.Add(axisInfo);
			return true;
		}

		public bool UnregisterAxis(JoystickAxis axis)
		{
			for (int i = 0; i < axisInfos.Count; i++)
			{
				AxisInfo info = axisInfos[i];
				if (info.Axis == axis)
				{
					axisInfos.RemoveAt(i);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True when any mapping of the button is held.
		/// </summary>
		public bool IsDowned(JoystickButton button)
		{
			for (int i = 0; i < buttonInfos.Count; i++)
			{
				ButtonInfo info = buttonInfos[i];
				if (info.Button == button && info.IsDown)
					return true;
			}
			return false;
		}

		public AxisInfo FindAxis(JoystickAxis axis)
		{
			for (int i = 0; i < axisInfos.Count; i++)
			{
				AxisInfo info = axisInfos[i];
				if (info.Axis == axis)
					return info;
			}
			return null;
		}

		public void CheckControllerConnected()
		{
			// Controllers with empty names are not counted. Messages are sent only when the count
			// crosses between zero and nonzero.
			int count = Input.GetJoystickNames().Count(name => (!string.IsNullOrEmpty(name)));

			if (!IsConnected && count > 0)
			{
				IsConnected = true;
				Debug.Log("Joystick Connected");
				new Connected().Dispatch();
			}
			else if (IsConnected && count == 0)
			{
				IsConnected = false;
				Debug.Log("Joystick Disconnected");
				new Disconnected().Dispatch();
			}
		}


		private ButtonInfo FindButtonMapping(KeyCode code, JoystickButton button)
		{
			for (int i = 0; i < buttonInfos.Count; i++)
			{
				ButtonInfo info = buttonInfos[i];
				if (info.Code == code && info.Button == button)
					return info;
			}
			return null;
		}

		private AxisInfo FindAxisMapping(JoystickAxisRaw axisRaw, JoystickAxis axis)
		{
			for (int i = 0; i < axisInfos.Count; i++)
			{
				AxisInfo info = axisInfos[i];
				if (info.Axis == axis && info.AxisRaw == axisRaw)
					return info;
			}
			return null;
		}


		private class ButtonInfo
		{
			public KeyCode		Code;
			public JoystickButton	Button;
			public object		Filter;
			public bool		IsDown;
		}
	}
}
