// The start: plays Unity's part for the game's scripts. It builds the boot scene and each hole as
// Unity would load them, then turns typed commands into touches, button clicks and contacts, and
// runs the frame loop. Art is left blank.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the parts that commands and reports reach. Ball and Attachment come from the boot scene;
/// Wall, Field, Pad, Well and Obstacle are replaced by each hole BuildHole makes.
/// </summary>
public class Scene
{
	public MenuController Menu;
	public GameObject Ball, Attachment, Wall, Field, Pad, Well, Obstacle;
	/// <summary>
	/// Only panels and labels made through Panel and Label are reported, in the order they were
	/// made.
	/// </summary>
	readonly List<GameObject> _Panels = new List<GameObject>();
	readonly List<Text> _Texts = new List<Text>();

	static void Main()
	{
		Scene scene = Build();
		Console.Write(scene.Report());
		// Runs until input ends. A failing command prints its message and the loop goes on, but
		// that command's captured output is lost.
		for (string line; (line = Console.ReadLine()) != null;)
		{
			try { Console.Write(scene.Run(line)); }
			catch (Exception e) { Console.WriteLine("error: " + e.Message); }
		}
	}

	public static Scene Build()
	{
		var scene = new Scene();
		// Reset destroys any earlier scene and reloads saved prefs, so each Build starts from the
		// saved progress alone.
		Engine.Reset();
		// Set before loading, since Engine.Frame calls LevelLoader for each hole load the game
		// asks for.
		Engine.LevelLoader = scene.BuildHole;
		Engine.Load(scene.BuildBoot);
		// One frame, so every active behaviour has run Start before the scene is returned.
		Engine.Frame();
		return scene;
	}

	static GameObject Make(string name, GameObject parent = null, float x = 0, float y = 0, float z = 0)
	{
		var go = new GameObject(name);
		go.transform.parent = parent?.transform;
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}

	/// <summary>
	/// Panels start hidden unless active is true. During Engine.Load, SetActive only records the
	/// flag, and the objects wake once the build ends.
	/// </summary>
	GameObject Panel(string name, GameObject parent, bool active = false)
	{
		GameObject panel = Make(name, parent);
		panel.SetActive(active);
		_Panels.Add(panel);
		return panel;
	}

	Text Label(string name, GameObject panel, string text = "")
	{
		Text label = Make(name, panel).AddComponent<Text>();
		label.text = text;
		_Texts.Add(label);
		return label;
	}

	static AudioClip Clip(string name, float length) => new AudioClip { name = name, length = length };

	void BuildBoot()
	{
		GameObject canvas = Make("Canvas");
		Menu = canvas.AddComponent<MenuController>();
		Make("EasyTouch", canvas).AddComponent<EasyTouch>();
		Menu._TitlePanel = Panel("Title", canvas, true);
		Label("Tap", Menu._TitlePanel, "Tap To Start");
		Menu._MenuPanel = Panel("Menu", canvas);
		Menu._LevelText = Label("Level", Menu._MenuPanel);
		Menu._BestText = Label("Best", Menu._MenuPanel);
		Menu._SoundText = Label("Sound", Menu._MenuPanel, "Sound On");
		Menu._GamePanel = Panel("Game", canvas);
		Menu._ScoreText = Label("Strokes", Menu._GamePanel);
		Menu._GameSubPanel = Panel("Shot", Menu._GamePanel, true);
		Menu._PowerText = Label("Power", Menu._GameSubPanel, "20");
		Menu._PowerSlider = Make("PowerSlider", Menu._GameSubPanel).AddComponent<Slider>();
		Menu._PowerSlider.value = 20;
		Menu._PowerSlider.onValueChanged += value => Menu.OnSliderChanged();
		Menu._GameOverPanel = Panel("GameOver", canvas);
		Menu._ScoreTextGameOver = Label("Result", Menu._GameOverPanel);
		Menu._WinImage = Make("WinImage", Menu._GameOverPanel).AddComponent<Image>();
		Menu._NextButton = Make("Next", Menu._GameOverPanel).AddComponent<Button>();
		Menu._WinSprite = new Sprite { name = "Win" };
		Menu._LoseSprite = new Sprite { name = "Lose" };
		Menu._LoadingPanel = Panel("Loading", canvas);
		Menu._MenuCamera = Make("MenuCamera", canvas, 0, 10, -15);
		Menu._MenuCamera.AddComponent<Camera>();
		Menu.AdmobBannerAndroid = "banner";
		Menu.AdmobInterstitialAndroid = "interstitial";

		Ball = Make("Ball");
		Rigidbody body = Ball.AddComponent<Rigidbody>();
		body.drag = 2;
		Ball.AddComponent<AudioSource>();
		Ball.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.2f);
		Ball.AddComponent<BallController>();
		Menu._Ball = Ball;

		Attachment = Make("BallAttachment");
		var aim = Attachment.AddComponent<BallAttachmentController>();
		Attachment.AddComponent<AudioSource>();
		Attachment.AddComponent<ArcReactor_Launcher>().Distance = 20;
		GameObject aimCamera = Make("AimCamera", Attachment, 0, 2, -6);
		// 18.43 degrees is atan(2 / 6), so from its offset of 2 up and 6 back the camera looks
		// down at the attachment's origin.
		aimCamera.transform.localRotation = Quaternion.Euler(18.43f, 0, 0);
		aimCamera.AddComponent<Camera>();
		// Layer 9 is the layer each hole gives its Tree.
		aimCamera.AddComponent<ClearSight>()._LayerMask = 1 << 9;
		aim._BallTransform = Ball.transform;
		aim._BallRigidBody = body;
		aim._BallHit = Clip("hit", 1);
		aim._BallInGoal = Clip("in goal", 1);
		aim._Ah = Clip("ah", 1);
		aim._Applause = Clip("applause", 2);
		aim._Zap = Clip("zap", 0.5f);
		aim._Explosion = Make("Explosion");
		// Kept objects survive hole loads; Engine.Frame destroys every other root object before
		// building the next hole.
		UnityEngine.Object.DontDestroyOnLoad(aim._Explosion);
		aim._BallMaterial = new PhysicMaterial();
		Menu._BallAttachment = Attachment;
		Menu._BallAttachmentController = aim;
	}

	/// <summary>
	/// Runs inside Engine.Frame for each requested load, with the level index. It reassigns the
	/// part fields so the contact commands reach the new hole.
	/// </summary>
	void BuildHole(int number)
	{
		GameObject hole = Make("Hole " + number);
		var holeController = hole.AddComponent<HoleController>();
		holeController._Start = Make("Start", hole).transform;
		// With the start at the origin, the goal at (4, 0, 10) lies atan2(4, 10), about 21.8
		// degrees, right of straight ahead.
		holeController._Goal = Make("Goal", hole, 4, 0, 10).transform;
		Wall = Make("Wall", hole, 0, 0, 15);
		Wall.AddComponent<SoundController>();
		Field = Make("ForceField", hole, -4, 0, 8);
		Field.AddComponent<SoundController>()._IsForceField = true;
		Pad = Make("Pad", hole, 0, 0, 4);
		Pad.AddComponent<SoundController>()._AudioClip = Clip("boing", 0.5f);
		Well = Make("GravityWell", hole, 2, 0, 6);
		Well.AddComponent<Rigidbody>().mass = 3;
		Well.AddComponent<GravityController>();
		Obstacle = Make("Tree", hole, 0, 1, -3);
		Obstacle.layer = 9;
		Obstacle.AddComponent<BoxCollider>();
		Obstacle.AddComponent<Renderer>();
		foreach (GameObject part in new[] { Wall, Field, Pad, Well })
			part.AddComponent<BoxCollider>();
	}

	static void Frames(float seconds)
	{
		// Rounds to whole frames at 60 per second: 0.5 s is 30 frames, 0 is none.
		for (int i = 0; i < Math.Round(seconds * 60); i++)
			Engine.Frame();
	}

	/// <summary>
	/// The first frame with touching set reads as a press and the last as a release, with the held
	/// frames between. A tap is those two frames alone, so two taps end about 0.03 s apart.
	/// </summary>
	static void Touch(float x, float seconds)
	{
		Input.touching = true;
		Input.mousePosition = new Vector3(x, Screen.height / 2, 0);
		Engine.Frame();
		Frames(seconds);
		Input.touching = false;
		Engine.Frame();
	}

	public string Run(string line)
	{
		TextWriter console = Console.Out;
		var log = new StringWriter();
		Console.SetOut(log);
		// Console output during the command, such as sounds and ad logs, is captured, and the
		// console is restored even when the command throws.
		try { Do(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)); }
		finally { Console.SetOut(console); }
		return log + Report();
	}

	void Do(string[] words)
	{
		string argument = words.Length > 1 ? words[1] : "";
		// side is -1 only for "left". A hold touches a quarter of the width from the centre: x =
		// 270 left or 810 right at 1080 wide.
		float center = Screen.width / 2, side = argument == "left" ? -1 : 1;
		switch (words.FirstOrDefault())
		{
		case null: return;
		case "tap": Touch(center, 0); break;
		case "doubletap": Touch(center, 0); Touch(center, 0); break;
		case "hold": Touch(center + side * center / 2, float.Parse(words[2])); break;
		case "swipe":
			Input.touching = true;
			// Eleven frames moving 20 pixels each, 200 in all. The swipe starts once the drag
			// passes 20, and the release frame ends it.
			for (int i = 0; i <= 10; i++)
			{
				Input.mousePosition = new Vector3(center + side * 20 * i, Screen.height / 2, 0);
				Engine.Frame();
			}
			Input.touching = false;
			Engine.Frame();
			break;
		case "press":
			// Any public parameterless MenuController method can be pressed by name; anything else
			// is an unknown command.
			var method = typeof(MenuController).GetMethod(argument);
			if (method == null || method.GetParameters().Length > 0)
				goto default;
			// Next only clicks while the button is interactable.
			if (argument != "NextButtonPressed" || Menu._NextButton.interactable)
				method.Invoke(Menu, null);
			break;
		case "slider": Menu._PowerSlider.value = float.Parse(argument); break;
		case "wait": Frames(float.Parse(argument)); return;
		case "align": Menu._BallAttachmentController.AlignToHole(Menu._HoleController._Goal); break;
		case "goal": Menu.IsInGoal(); break;
		case "out": Menu.IsOutOfBounds(); break;
		case "wall": Engine.Contact("OnCollisionEnter", Ball, Wall); break;
		case "field": Engine.Contact("OnCollisionEnter", Ball, Field); break;
		case "pad": Engine.Contact("OnTriggerEnter", Ball, Pad); break;
		case "well":
			for (int i = 0; i < 60; i++)
			{
				Engine.Contact("OnTriggerStay", Ball, Well);
				Engine.Frame();
			}
			break;
		default: Console.WriteLine("unknown command: " + string.Join(" ", words)); return;
		}
		// Every other command is followed by half a second, 30 frames, so its effects settle
		// before the report.
		Frames(0.5f);
	}

	public string Report()
	{
		string shown = string.Join(" ", _Panels.Where(p => p.activeInHierarchy).Select(p => p.name));
		// Each shown, non-empty label adds its text, prefixed by the object's name unless the text
		// begins with it, so "Sound On" stands alone. Blank lines are dropped and line breaks
		// become " / ": "A\n\nB" reads "A / B".
		string texts = string.Concat(_Texts.Where(t => t.gameObject.activeInHierarchy && t.text != "")
			.Select(t => " | " + (t.text.StartsWith(t.gameObject.name) ? "" : t.gameObject.name + ": ") + t.text.Replace("\n\n", "\n").Replace("\n", " / ")));
		string report = "[" + shown + "]" + texts + "\n";
		if (Menu._GameOverPanel.activeSelf)
			report += "  " + Menu._WinImage.sprite.name + (Menu._NextButton.interactable ? ", Next" : "") + "\n";
		if (Ball.activeSelf)
		{
			Vector3 forward = Attachment.transform.forward;
			var launcher = Attachment.GetComponent<ArcReactor_Launcher>();
			// Aim is the heading of the attachment's forward in whole degrees: 0 along +z,
			// positive toward +x. The ray length shows only while the launcher has rays.
			report += "  ball " + Ball.transform.position + " velocity " + Ball.GetComponent<Rigidbody>().velocity
				+ " aim " + Math.Round(Math.Atan2(forward.x, forward.z) * Mathf.Rad2Deg) + " deg"
				+ (launcher.Rays > 0 ? " ray " + launcher.Distance : "") + "\n";
		}
		if (GameObject.Find("Explosion(Clone)") != null)
			report += "  explosion\n";
		return report;
	}
}
