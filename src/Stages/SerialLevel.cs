/*
 * Objects for XmlSerializer that hold one level's saved data. SerialLevel nests a starting car, a
 * finish spot, win conditions, times, and lists of prefab objects and static cars. SerialFreeRide
 * wraps a level with a list of places, and SerialMaze holds maze settings as attributes. Position
 * and rotation come from SerialObject, stored as six float attributes and rebuilt into Vector3 by
 * get-only properties, which the serializer skips. Each class keeps a public parameterless
 * constructor because XmlSerializer needs one to create instances while reading. Field
 * initializers then act as defaults for any element or attribute missing from the XML.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Stages
{
	// Классы для сериализации уровней

	public class SerialLevel
	{
		// Основные параметры уровня
		[XmlAttribute("number")] public byte Number;
		[XmlElement("description")] public string Description;
		/// <summary>
		/// Car, Finish and WinningConditions start as new instances, so a level read from XML
		/// without those elements still has non-null defaults.
		/// </summary>
		[XmlElement("car")] public SerialCar Car = new SerialCar();
		[XmlElement("finish")] public SerialFinish Finish = new SerialFinish();
		[XmlElement("conditions")] public SerialWinningConditions WinningConditions = new SerialWinningConditions();
		/// <summary>
		/// Time is marked XmlIgnore, so it is neither written nor read; only the Times list reaches
		/// the XML.
		/// </summary>
		[XmlIgnore] public SerialTime Time = new SerialTime();
		[XmlArray("times"), XmlArrayItem("time")] public List<SerialTime> Times = new List<SerialTime>();
		// Загружаемые объекты уровня
		[XmlElement("disabledStageObjects")] public string DisabledStageObjects = string.Empty;
		[XmlArray("prefabs"), XmlArrayItem("object")] public List<SerialPrefabObject> StagePrefabs = new List<SerialPrefabObject>();
		[XmlArray("staticCars"), XmlArrayItem("car")] public List<SerialStaticCar> StaticCars = new List<SerialStaticCar>();
	}

	public class SerialObject
	{
		[XmlAttribute("px")] public float PosX;
		[XmlAttribute("py")] public float PosY;
		[XmlAttribute("pz")] public float PosZ;
		[XmlAttribute("rx")] public float RotX;
		[XmlAttribute("ry")] public float RotY;
		[XmlAttribute("rz")] public float RotZ;

		public SerialObject() {}
		public SerialObject(UnityEngine.Vector3 pos, UnityEngine.Vector3 rot)
		{
			PosX = pos.x; PosY = pos.y; PosZ = pos.z; RotX = rot.x; RotY = rot.y; RotZ = rot.z;
		}
		/// <summary>
		/// Each read builds a new Vector3 from the fields; since Vector3 is a struct, changing the
		/// returned value does not change this object.
		/// </summary>
		[XmlIgnore] public UnityEngine.Vector3 Position { get { return new UnityEngine.Vector3(PosX, PosY, PosZ); } }
		[XmlIgnore] public UnityEngine.Vector3 Rotation { get { return new UnityEngine.Vector3(RotX, RotY, RotZ); } }
	}

	public class SerialWinningConditions
	{
		/// <summary>
		/// The true defaults apply when an attribute is missing from the XML, so a level file
		/// without them permits both braking and gear shifting.
		/// </summary>
		[XmlAttribute("brake")]    public bool CanBrake = true;
		[XmlAttribute("shiftGears")] public bool CanShiftGears = true;
		public SerialWinningConditions() {}
		public SerialWinningConditions(bool brake, bool gears)
		{
			CanBrake = brake; CanShiftGears = gears;
		}
	}

	public class SerialCar : SerialObject
	{
		[XmlAttribute("dir")] public CarDirectionType CarDirection = CarDirectionType.Forward;
		
		/// <summary>
		/// XmlSerializer writes enum members by name, so the XML holds Forward or Backward, not 1
		/// or -1.
		/// </summary>
		public enum CarDirectionType { Forward = 1, Backward = -1 }
		public SerialCar() {}
		public SerialCar(UnityEngine.Vector3 pos, UnityEngine.Vector3 rot, CarDirectionType dir) 
			: base(pos, rot)
		{
			CarDirection = dir;
		}
	}

	public class SerialFinish : SerialObject
	{
		[XmlAttribute("id")]   public string ID;
		[XmlAttribute("dir")]  public bool ParkingDirection;
		[XmlAttribute("fl")]   public bool PostFrontLeft;
		[XmlAttribute("fr")]   public bool PostFrontRight;
		[XmlAttribute("rl")]   public bool PostRearLeft;
		[XmlAttribute("rr")]   public bool PostRearRight;
		/// <summary>
		/// Created with zero position and rotation, so a finish read without a ca element still has
		/// a camera entry.
		/// </summary>
		[XmlElement("ca")]     public SerialObject ParkingCamera = new SerialObject(UnityEngine.Vector3.zero, UnityEngine.Vector3.zero);
		
		public SerialFinish() {}
		public SerialFinish(UnityEngine.Vector3 pos, UnityEngine.Vector3 rot, string id, bool direction, bool showFL, bool showFR, bool showRL, bool showRR) 
			: base(pos, rot)
		{
			ID = id; ParkingDirection = direction; PostFrontLeft = showFL; PostFrontRight = showFR; PostRearLeft = showRL; PostRearRight = showRR;
		}

	}

	public class SerialPrefabObject : SerialObject
	{
		[XmlAttribute("id")] public string ID; 

		public SerialPrefabObject() {}
		public SerialPrefabObject(UnityEngine.Vector3 pos, UnityEngine.Vector3 rot, string id) : base(pos, rot) { ID = id; }
	}

	public class SerialStaticCar : SerialPrefabObject
	{
		/// <summary>
		/// Has no initializer, so it stays null when the element is absent, and XmlSerializer omits
		/// the element when the value is null.
		/// </summary>
		[XmlElement("trigger")] public SerialTrigger Trigger;

		public SerialStaticCar() {}
		public SerialStaticCar(UnityEngine.Vector3 pos, UnityEngine.Vector3 rot, string id) : base(pos, rot, id) {}
	}

	public class SerialTrigger : SerialObject
	{
		[XmlAttribute("sx")] public float ScaX;
		[XmlAttribute("sy")] public float ScaY;
		[XmlAttribute("sz")] public float ScaZ;
		[XmlAttribute("loop")] public bool Loop;
		[XmlArray("actions"), XmlArrayItem("action")] public List<SerialActionTrigger> Actions = new List<SerialActionTrigger>();

		public SerialTrigger() {}
		public SerialTrigger(bool loop, UnityEngine.Vector3 pos, UnityEngine.Vector3 rot, UnityEngine.Vector3 sca) : base(pos, rot)
		{
			Loop = loop;
			ScaX = sca.x; ScaY = sca.y; ScaZ = sca.z;
		}

		[XmlIgnore] public UnityEngine.Vector3 Scale { get { return new UnityEngine.Vector3(ScaX, ScaY, ScaZ); } }
	}

	[System.Serializable]
	public class SerialActionTrigger
	{
		[XmlAttribute("act")]  public StageTrigger.TriggerActionType Action;
		[XmlAttribute("dur")]  public float Duration;
		[XmlAttribute("wait")] public bool WaitForFinish;
		[XmlAttribute("meth")] public UITweener.Method TweenMethod;
		[XmlAttribute("x")]    public float ToX;
		[XmlAttribute("y")]    public float ToY;
		[XmlAttribute("z")]    public float ToZ;

		public SerialActionTrigger() {}
		public SerialActionTrigger(StageTrigger.TriggerActionType action, float duration, bool waitForFinish
			, UITweener.Method tweenMethod, UnityEngine.Vector3 to)
		{
			// Assigning To goes through its setter, which splits the vector into ToX, ToY and ToZ.
			Action = action; Duration = duration; WaitForFinish = waitForFinish; TweenMethod = tweenMethod; To = to;
		}

		[XmlIgnore] public UnityEngine.Vector3 To { get { return new UnityEngine.Vector3(ToX, ToY, ToZ); } set { ToX = value.x; ToY = value.y; ToZ = value.z; } }
	}

	public class SerialTime
	{
		/// <summary>
		/// Stored as short, so each value lies between -32768 and 32767.
		/// </summary>
		[XmlAttribute("car")] public short CarId;
		[XmlAttribute("t1")]  public short First;
		[XmlAttribute("t2")]  public short Second;
		[XmlAttribute("t3")]  public short Third;

		public SerialTime() {}
		public SerialTime(short carId, short first, short second, short third)
		{
			CarId = carId; First = first; Second = second; Third = third;
		}
	}

	public class SerialFreeRide
	{
		[XmlElement("level")] public SerialLevel Level = new SerialLevel();
		/// <summary>
		/// Each place is a plain SerialObject, carrying only position and rotation.
		/// </summary>
		[XmlArray("places"), XmlArrayItem("place")] public List<SerialObject> Places = new List<SerialObject>();
	}

	public class SerialMaze
	{
		/// <summary>
		/// Number, Multipler and Stars default to 1 when their attributes are missing; SizeX,
		/// SizeY, AddStars and AddStarsProb default to 0.
		/// </summary>
		[XmlAttribute("number")] public byte Number = 1;
		[XmlAttribute("sizeX")] public byte SizeX;
		[XmlAttribute("sizeY")] public byte SizeY;
		[XmlAttribute("multipler")] public byte Multipler = 1;
		[XmlAttribute("wall")] public string WallName;
		[XmlAttribute("point")] public string PointName;
		[XmlAttribute("star")] public string StarName;
		[XmlAttribute("stars")] public byte Stars = 1;
		[XmlAttribute("add-stars")] public byte AddStars;
		[XmlAttribute("add-stars-prob")] public byte AddStarsProb;
	}
}
