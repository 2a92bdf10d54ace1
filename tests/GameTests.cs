/*
 * Plays the game's scripts as a player would, through Scene. Each test builds a fresh scene, feeds
 * it the same command lines the console takes, and checks the returned reports, the ints saved in
 * PlayerPrefs and object state. Engine keeps its state in statics, so every Build tears down the
 * scene before it. The gravity test builds a small scene of its own with Engine.Load.
 */
using System;
using System.IO;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using Xunit;

// The jobs, played through the example's scene and frame loop as a player would.
public class GameTests
{
	static Scene Start(int maxHole = 0)
	{
		// The file is deleted first because Build reloads prefs from it. maxHole is then set only
		// in memory, where later steps such as the tap read it.
		File.Delete("PlayerPrefs.txt");
		Scene scene = Scene.Build();
		if (maxHole > 0)
			PlayerPrefs.SetInt("Max Hole", maxHole);
		return scene;
	}

	static Scene Play()
	{
		Scene scene = Start();
		scene.Run("tap");
		scene.Run("doubletap");
		return scene;
	}

	static double Aim(Scene scene)
	{
		Vector3 forward = scene.Attachment.transform.forward;
		return Math.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;
	}

	static Vector3 Velocity(Scene scene) => scene.Ball.GetComponent<Rigidbody>().velocity;

	[Fact]
	public void TitleTapLoadsSavedProgress()
	{
		Scene scene = Start();
		Assert.StartsWith("[Title]", scene.Report());
		Assert.Contains("[Menu] | Level: 1 / Double Tap To Play", scene.Run("tap"));
		Assert.Contains("Level: 45 / Double Tap", Start(45).Run("tap"));
		// A saved hole past 50 is expected to show level 1.
		Assert.Contains("Level: 1 / Double Tap", Start(51).Run("tap"));
	}

	[Fact]
	public void MenuBrowsesHolesWithWrapAndOrbits()
	{
		Scene scene = Start(3);
		scene.Run("tap");
		// From 3, a left swipe steps up to 4, past the highest unlocked hole, and two right swipes
		// go down to 2. The left button steps down and wraps from 1 to 50; the right button wraps
		// back.
		Assert.Contains("Level: 4 / Locked", scene.Run("swipe left"));
		Assert.Contains("Level: 2 / Double Tap", scene.Run("swipe right") + scene.Run("swipe right"));
		Assert.Contains("Level: 50 / Locked", scene.Run("press LeftButtonPress") + scene.Run("press LeftButtonPress"));
		Assert.Contains("Level: 1 / Double Tap", scene.Run("press RightButtonPress"));
		// Gestures during a load are ignored.
		scene.Menu.On_SwipeEnd(new Gesture { swipe = EasyTouch.SwipeDirection.Left });
		scene.Menu.On_SwipeEnd(new Gesture { swipe = EasyTouch.SwipeDirection.Left });
		scene.Menu.On_DoubleTap(new Gesture());
		Assert.StartsWith("[Menu] | Level: 2 / Double Tap", scene.Run("wait 1"));
		Vector3 camera = scene.Menu._MenuCamera.transform.position;
		scene.Run("wait 1");
		Assert.NotEqual(camera, scene.Menu._MenuCamera.transform.position);
	}

	[Fact]
	public void PlayStartsAnUnlockedHoleOnly()
	{
		Scene scene = Start();
		scene.Run("tap");
		scene.Run("swipe right");
		// From hole 1 a right swipe wraps to 50, which is locked, so neither way of playing starts
		// it.
		Assert.StartsWith("[Menu] | Level: 50 / Locked", scene.Run("doubletap"));
		Assert.StartsWith("[Menu] | Level: 50 / Locked", scene.Run("press PlayButtonPress"));
		scene.Run("swipe left");
		string report = scene.Run("doubletap");
		Assert.StartsWith("[Game Shot] | Strokes: 0 | Power: 20", report);
		// The new hole puts the ball at rest at the origin, aimed straight ahead, with the ray as
		// long as the starting power of 20.
		Assert.Contains("ball (0.00, 0.00, 0.00) velocity (0.00, 0.00, 0.00) aim 0 deg ray 20", report);
	}

	[Fact]
	public void AimTurnsWhileHeldAndAlignsToTheHole()
	{
		Scene scene = Play();
		// The right button stays down through the 30 settling frames before Release, which turns
		// the aim 30 degrees.
		scene.Run("press RightButtonPress");
		scene.Run("press Release");
		Assert.Equal(30, Aim(scene), 0.5);
		scene.Run("swipe left");
		Assert.Equal(21, Aim(scene), 0.5);
		scene.Run("align");
		// Align points at the goal at (4, 0, 10): atan2(4, 10) is about 21.8 degrees.
		Assert.Equal(Math.Atan2(4, 10) * Mathf.Rad2Deg, Aim(scene), 0.5);
	}

	[Fact]
	public void PowerArrowsMoveTheSliderThatTheShotReads()
	{
		Scene scene = Play();
		// The arrow is held about a second, the half-second settle plus wait 0.5, and the power
		// rises from 20 to about 35.
		scene.Run("press ArrowUpButtonPressed");
		scene.Run("wait 0.5");
		scene.Run("press Release");
		float power = scene.Menu._PowerSlider.value;
		Assert.InRange(power, 33, 37);
		Assert.Equal("" + Mathf.RoundToInt(power), scene.Menu._PowerText.text);
		scene.Menu.HitBallButtonPressed();
		// Hit is called directly, so no frame damps the speed: the forward speed is twice the
		// power.
		Assert.Equal(2 * power, Velocity(scene).z, 3);

		scene = Play();
		Assert.Contains("Power: 70", scene.Run("slider 70"));
		Assert.Equal(70, scene.Attachment.GetComponent<ArcReactor_Launcher>().Distance);
		scene.Run("press ArrowDownButtonPressed");
		Assert.InRange(scene.Menu._PowerSlider.value, 60, 66);
	}

	[Fact]
	public void HitRollsSteersAndRestsForTheNextShot()
	{
		Scene scene = Play();
		string report = scene.Run("press HitBallButtonPressed");
		Assert.Contains("sound: hit", report);
		Assert.Contains("[Game] | Strokes: 1", report);
		Assert.True(Velocity(scene).z > 0);
		scene.Run("hold right 1");
		Assert.Equal(15, Aim(scene), 1.0);
		// The ball is still rolling after 3 s. By 6 s it rests, the shot panel returns with the
		// same stroke count, and the ray is launched again.
		Assert.StartsWith("[Game] | Strokes: 1", scene.Run("wait 3"));
		Assert.Contains("[Game Shot] | Strokes: 1", scene.Run("wait 3"));
		Assert.Contains("ray 20", scene.Report());
	}

	[Fact]
	public void RestingAtTheTenthStrokeLoses()
	{
		Scene scene = Play();
		// Zero power lets each stroke come to rest within the 4 s wait; the tenth resting stroke
		// is a loss.
		scene.Run("slider 0");
		for (int stroke = 1; stroke < 10; stroke++)
		{
			scene.Run("press HitBallButtonPressed");
			Assert.Contains("[Game Shot] | Strokes: " + stroke, scene.Run("wait 4"));
		}
		scene.Run("press HitBallButtonPressed");
		Assert.Contains("[GameOver] | Result: 10\n  Lose\n", scene.Run("wait 4"));
	}

	[Fact]
	public void AimStraightUpGivesNoForce()
	{
		Scene scene = Play();
		// The aim points straight up, and the test expects no velocity at all from the shot.
		scene.Attachment.transform.rotation = Quaternion.Euler(-90, 0, 0);
		scene.Menu.HitBallButtonPressed();
		Assert.Equal(0, Velocity(scene).sqrMagnitude);
	}

	[Fact]
	public void GoalKeepsBestScoreAndUnlocksOnlyPastTheHighest()
	{
		Scene scene = Play();
		scene.Run("press HitBallButtonPressed");
		string report = scene.Run("goal");
		Assert.Contains("sound: in goal", report);
		Assert.Contains("[GameOver] | Result: 1\n  Win, Next\n", report);
		// Winning hole 1, the highest unlocked, unlocks hole 2.
		Assert.Equal(2, PlayerPrefs.GetInt("Max Hole"));

		scene.Run("press PlayAgainButtonPressed");
		scene.Run("press HitBallButtonPressed");
		scene.Run("wait 6");
		scene.Run("press HitBallButtonPressed");
		scene.Run("goal");
		Assert.Contains("Level: 1 / Double Tap To Play / Swipe For More | Best: 1", scene.Run("press MenuButtonPressed"));
		Assert.Equal(2, PlayerPrefs.GetInt("Max Hole"));
		scene.Run("doubletap");
		scene.Run("goal");
		Assert.Contains("Best: 0", scene.Run("press MenuButtonPressed"));

		// A fresh Build reads the saved file, so this checks that the unlock was saved.
		Assert.Contains("Level: 2 / Double Tap", Scene.Build().Run("tap"));

		scene = Start(50);
		scene.Run("tap");
		scene.Run("doubletap");
		scene.Run("goal");
		Assert.Contains("Level: 50 / Double Tap", Scene.Build().Run("tap"));
	}

	[Fact]
	public void OutOfBoundsLosesAndNextDoesNothing()
	{
		Scene scene = Play();
		string report = scene.Run("out");
		Assert.Contains("sound: ah", report);
		Assert.Contains("[GameOver] | Result: 0\n  Lose\n  explosion\n", report);
		// Next is not interactable after a loss, so pressing it leaves the report unchanged.
		Assert.Equal("[GameOver] | Result: 0\n  Lose\n  explosion\n", scene.Run("press NextButtonPressed"));
	}

	[Fact]
	public void NextPlayAgainAndMenuWithAdsAndPersistentBall()
	{
		File.Delete("PlayerPrefs.txt");
		// Build is not run through Run, so the console is captured by hand to see the banner shown
		// at boot.
		TextWriter console = Console.Out;
		var log = new StringWriter();
		Console.SetOut(log);
		Scene scene = Scene.Build();
		Console.SetOut(console);
		Assert.Contains("ad: BannerView banner", log.ToString());
		scene.Run("tap");
		scene.Run("doubletap");
		GameObject ball = scene.Ball;
		scene.Run("press HitBallButtonPressed");
		scene.Run("goal");
		Assert.Contains("ad: InterstitialAd interstitial", scene.Run("press NextButtonPressed"));
		Assert.Equal("Hole 2", scene.Menu._HoleController.gameObject.name);
		Assert.StartsWith("[Game Shot] | Strokes: 0", scene.Report());
		Assert.Same(ball, GameObject.Find("Ball"));

		scene.Run("press HitBallButtonPressed");
		scene.Run("goal");
		Assert.DoesNotContain("ad:", scene.Run("press NextButtonPressed"));
		Assert.Equal("Hole 3", scene.Menu._HoleController.gameObject.name);
		scene.Run("press HitBallButtonPressed");
		scene.Run("out");
		Assert.Contains("[Game Shot] | Strokes: 0", scene.Run("press PlayAgainButtonPressed"));
		Assert.Equal("Hole 3", scene.Menu._HoleController.gameObject.name);
		Assert.Contains("[Menu] | Level: 3 / Double Tap", scene.Run("press MenuButtonPressed"));

		Assert.Contains("ad: Chartboost interstitial", scene.Run("press showChartboostInterstitial"));
		Assert.DoesNotContain("ad:", scene.Run("press showChartboostInterstitial"));
	}

	[Fact]
	public void AimAndItsCameraFollowTheBall()
	{
		Scene scene = Play();
		scene.Run("press HitBallButtonPressed");
		Transform aim = scene.Attachment.transform;
		// The attachment keeps up with the ball, and its camera stays at its local offset, 6
		// behind and 2 above.
		Assert.Equal(scene.Ball.transform.position.z, aim.position.z, 3);
		Vector3 camera = aim.GetComponentInChildren<Camera>().transform.position;
		Assert.Equal(aim.position.z - 6, camera.z, 3);
		Assert.Equal(2, camera.y, 3);
	}

	[Fact]
	public void SoundTurnsOffAndOn()
	{
		Scene scene = Play();
		Assert.Contains("Sound Off", scene.Run("press AudioButtonPress") + scene.Run("press MenuButtonPressed"));
		scene.Run("doubletap");
		Assert.DoesNotContain("sound:", scene.Run("press HitBallButtonPressed"));
		Assert.Contains("Sound On", scene.Run("press AudioButtonPress") + scene.Run("press MenuButtonPressed"));
	}

	[Fact]
	public void WallsAndFieldsSoundOnceAtATimeAndPadsPlayTheirClip()
	{
		Scene scene = Play();
		scene.Run("press HitBallButtonPressed");
		// Right after the hit the wall is expected to stay silent, and a second later to play the
		// hit clip. The field does the same with zap, while the pad plays its own clip at once.
		Assert.DoesNotContain("sound:", scene.Run("wall"));
		scene.Run("wait 1");
		Assert.Contains("sound: hit", scene.Run("wall"));
		Assert.DoesNotContain("sound:", scene.Run("field"));
		scene.Run("wait 1");
		Assert.Contains("sound: zap", scene.Run("field"));
		Assert.Contains("sound: boing", scene.Run("pad"));
	}

	[Fact]
	public void GravityWellPullsBodiesOnly()
	{
		// Builds its own scene: a well of mass 3 two units ahead of a body at the origin, plus a
		// collider with no Rigidbody.
		Engine.Reset();
		GameObject well = null, body = null, still = null;
		Engine.Load(() =>
		{
			well = new GameObject("Well");
			well.transform.position = new Vector3(0, 0, 2);
			well.AddComponent<Rigidbody>().mass = 3;
			well.AddComponent<GravityController>();
			body = new GameObject("Body");
			body.AddComponent<Rigidbody>();
			body.AddComponent<BoxCollider>();
			still = new GameObject("Still");
			still.AddComponent<BoxCollider>();
		});
		Engine.Frame();
		Engine.Contact("OnTriggerStay", body, well);
		// One contact is expected to add 1.5 times one frame's time to the body's speed toward the
		// well.
		Assert.Equal(1.5f * Time.deltaTime, body.GetComponent<Rigidbody>().velocity.z, 5);
		Engine.Contact("OnTriggerStay", still, well);
		Engine.Frame();
		Assert.Equal(0, still.transform.position.sqrMagnitude);
	}

	[Fact]
	public void ClearSightSeesThroughWhatBlocksTheBall()
	{
		Scene scene = Play();
		// The tree at (0, 1, -3) sits on the line from the aim camera at (0, 2, -6) to the ball at
		// the origin, so it is see-through.
		var look = scene.Obstacle.GetComponent<Renderer>().material;
		Assert.True(look.color.a < 1);
		scene.Run("press RightButtonPress");
		// Turning the aim swings the camera off that line, and the tree returns to full opacity.
		Assert.Equal(1, look.color.a);
	}
}
