/*
 * XML-bound reward amounts, held as bytes, for login, like and invite actions.
 */
using System;
using System.Xml.Serialization;

namespace Management
{
	[Serializable]
	public class SettingsFacebook
	{
		[XmlAttribute("c")] public byte LoginReward;
		[XmlAttribute("d")] public byte LikeReward;
		[XmlAttribute("e")] public byte InviteReward;
	}
}
