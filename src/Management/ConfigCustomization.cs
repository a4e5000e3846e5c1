/*
 * Serializable customization assets: repaint colors, rim materials keyed by RimColorType, wheel
 * meshes per atlas, and a default license-plate texture.
 */
using System;
using UnityEngine;

namespace Management
{
	[Serializable]
	public class ConfigCustomization
	{
		public Color[] RepaintColors;

		public ConfigCustomizationRimMaterial[] RimMaterials;

		public ConfigCustomizationWheel[] Rims;

		public Texture2D DefaultLicensePlate;
	}

	/// <summary>
	/// Pairs one rim color with its material; nothing here enforces a single entry per color.
	/// </summary>
	[Serializable]
	public class ConfigCustomizationRimMaterial
	{
		public AppRunner.RimColorType RimColor;

		public Material RimMaterial;
	}

	[Serializable]
	public class ConfigCustomizationWheel
	{
		public string AtlasName;

		public AppRunner.RimColorType RimColor;

		public Mesh Tire;

		public Mesh Rim;

		public Mesh Brakes;
	}
}
