/*
 * Serializable per-car setup holding a display name, type byte, scene and atlas names, and picker
 * position.
 */
using System;
using UnityEngine;

namespace Management
{
	[Serializable]
	public class ConfigCar
	{
		public string Name;
		public byte Type;
		public string SceneName;
		public string AtlasName;

		public int CarPickerVertPosition;
	}
}
