/*
 * Reports whether any connected XR controller has its trigger button pressed, logging a message
 * when one does.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

public static class XRInputHelper
{
	public static bool AnyTriggerPressed()
	{
		var devices = new List<InputDevice>();
		InputDevices.GetDevicesWithCharacteristics(InputDeviceCharacteristics.Controller, devices);
		
		foreach (var device in devices)
		{
			// Devices that lack the trigger feature are skipped, and the search stops at the first
			// pressed trigger.
			if (device.TryGetFeatureValue(CommonUsages.triggerButton, out var trigger) && trigger)
			{
				Debug.Log("Trigger button is pressed.");
				return true;
			}		
		}

		return false;
	}
}
