/*
 * Serializable record pairing one SKU name with a Google, Amazon and Apple string.
 */
using System;

namespace Management
{
	[Serializable]
	public class StoreSkuMapping
	{
		public string SkuName;
		public string Google;
		public string Amazon;
		public string Apple;
	}
}
