// Stand-in for the Applifier Impact video plugin (global ApplifierImpactMobile). Nothing is
// shown: campaigns are available while Available is true, and showImpact reports the video
// completed (not skipped) through _videoCompletedDelegate at once.
using System.Collections.Generic;
using UnityEngine;

public partial class ApplifierImpactMobile : MonoBehaviour
{
	public delegate void VideoCompletedDelegate(string rewardItemKey, bool skipped);

	/// <summary>Set by the game: told when a video ends.</summary>
	public static VideoCompletedDelegate _videoCompletedDelegate;

	/// <summary>Stand-in: whether videos are available (default true).</summary>
	public static bool Available = true;

	public static bool Initialized { get; private set; }

	public static void init() { Initialized = true; }

	public static bool canShowCampaigns() { return Initialized && Available; }

	public static bool canShowImpact() { return Initialized && Available; }

	public static bool showImpact(string zoneId, string rewardItemKey, Dictionary<string, string> options)
	{
		if (!canShowImpact()) return false;
		if (_videoCompletedDelegate != null) _videoCompletedDelegate(rewardItemKey, false);
		return true;
	}
}
