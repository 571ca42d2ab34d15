/*
 * Maps a hotspot layer type to the hotspot types that belong to it, so callers can tell which
 * kinds of hotspot a layer offers.
 */
using System;

namespace IxreRia.BLManager.Entities
{
	public static class HotspotHelper
	{
		/// <summary>
		/// Both mouse-movement layers return this one shared instance. It has zero elements, so
		/// nothing can be written into it.
		/// </summary>
		private static readonly HotspotTypeEnum[] emptyHotspotTypesArray = new HotspotTypeEnum[] { };

		public static HotspotTypeEnum[] GetHotspotTypesByHotspotLayerType(HotspotLayerType hotspotLayerType)
		{
			switch (hotspotLayerType)
			{
				case HotspotLayerType.Regular:
					return new HotspotTypeEnum[] { HotspotTypeEnum.Regular };
				case HotspotLayerType.LeftJoystick4Direction:
					// Four-direction layers yield the four cardinal types in up, left, down, right
					// order. Eight-direction layers list the same four and then add the four
					// diagonals, giving eight entries.
					return new HotspotTypeEnum[] { HotspotTypeEnum.LeftJoystickUp, HotspotTypeEnum.LeftJoystickLeft, HotspotTypeEnum.LeftJoystickDown, HotspotTypeEnum.LeftJoystickRight };
				case HotspotLayerType.LeftJoystick8Direction:
					return new HotspotTypeEnum[] { HotspotTypeEnum.LeftJoystickUp, HotspotTypeEnum.LeftJoystickLeft, HotspotTypeEnum.LeftJoystickDown, HotspotTypeEnum.LeftJoystickRight, 
												   HotspotTypeEnum.LeftJoystickUpperLeft, HotspotTypeEnum.LeftJoystickUpperRight, HotspotTypeEnum.LeftJoystickLowerLeft, HotspotTypeEnum.LeftJoystickLowerRight };
				case HotspotLayerType.LeftJoystickMouseMovement:
					return emptyHotspotTypesArray;
				case HotspotLayerType.RightJoystick4Direction:
					return new HotspotTypeEnum[] { HotspotTypeEnum.RightJoystickUp, HotspotTypeEnum.RightJoystickLeft, HotspotTypeEnum.RightJoystickDown, HotspotTypeEnum.RightJoystickRight };
				case HotspotLayerType.RightJoystick8Direction:
					return new HotspotTypeEnum[] { HotspotTypeEnum.RightJoystickUp, HotspotTypeEnum.RightJoystickLeft, HotspotTypeEnum.RightJoystickDown, HotspotTypeEnum.RightJoystickRight, 
												   HotspotTypeEnum.RightJoystickUpperLeft, HotspotTypeEnum.RightJoystickUpperRight, HotspotTypeEnum.RightJoystickLowerLeft, HotspotTypeEnum.RightJoystickLowerRight };
				case HotspotLayerType.RightJoystickMouseMovement:
					return emptyHotspotTypesArray;
				// Any value not listed, such as an integer cast to the enum outside its members,
				// throws with that value in the message.
				default:
					throw new Exception(
						"Invalid or unknown hotspot layer type provided." + Environment.NewLine +
						"Hotspot layer type: " + hotspotLayerType
					);
			}
		}
	}
}
