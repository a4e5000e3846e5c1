/*
 * Bundles a car's type byte with its owned profile entry, prefab, parts, config and settings.
 */
using System;
using Cars;

namespace Management
{
	public class Car
	{
		public byte Type;
		public Profiles.ProfilePlayerCar Owned;
		public CarPrefab Prefab;
		public CarParts Parts;
		public ConfigCar Config;
		public SettingsCars Settings;
	}
}
