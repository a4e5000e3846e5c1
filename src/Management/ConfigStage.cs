/*
 * Serializable stage description with scene, XML, size and parking data, plus one atlas name per
 * game mode that GetAtlasName chooses between.
 */
using System;
using UnityEngine;

namespace Management
{
	[Serializable]
	public class ConfigStage
	{
		public string Name;

		public AppRunner.StageType Type;

		public string SceneName;

		public string AtlasTa;

		public string AtlasFr;

		public string AtlasLia;

		public string Xml;

		public int Levels;

		public Vector2 Size;

		public int ParkingPlaces;

		/// <summary>
		/// Only TimeAttack, FreeRide and LostInAction have atlases; any other mode returns an empty
		/// string instead of throwing.
		/// </summary>
		public string GetAtlasName(AppRunner.GameModeType gameMode)
		{
			switch (gameMode)
			{
				case AppRunner.GameModeType.TimeAttack:
					return AtlasTa;

				case AppRunner.GameModeType.FreeRide:
					return AtlasFr;

				case AppRunner.GameModeType.LostInAction:
					return AtlasLia;

				default:
					return string.Empty;
			}
		}
	}
}
