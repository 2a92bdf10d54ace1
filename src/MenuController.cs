/*
 * Runs the screens and input of a hole-by-hole ball game. A state machine moves between title,
 * menu, game and win/lose panels, and ChangeGameState sets the panels, camera and ball for each
 * state. In Game, touch gestures and UI buttons steer and power the shot; in Menu, they cycle
 * holes, and each change starts the LoadLevel coroutine, which loads the hole's scene and then
 * shows its best score and lock status. Update applies aim and power while the ball is still, and
 * after a shot watches the ball's speed to hand control back or end the hole. Progress lives in
 * PlayerPrefs: a best score per hole and the highest unlocked hole.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using HedgehogTeam.EasyTouch;
using ChartboostSDK;

public class MenuController : MonoBehaviour {

	enum GameState
	{
		None,
		Title,
		Login,
		Menu,
		Game,
		Win,
		Lose
	}

	public GameObject _TitlePanel;
	public GameObject _MenuPanel;
	public GameObject _GamePanel;
	public GameObject _GameSubPanel;
	public GameObject _GameOverPanel;
	public GameObject _LoadingPanel;
	public Text _ScoreText;
	public Text _HighScoreText;
	public Text _PowerText;
	public Text _LevelText;
	public Text _SoundText;
	public Text _ScoreTextGameOver;
	public Text _BestText;
	public Button _NextButton;
	public Sprite _WinSprite;
	public Sprite _LoseSprite;
	public Image _WinImage;

	/// <summary>
	/// Starts as None, the enum default, until Start switches to Title. It is assigned only at the
	/// end of ChangeGameState, so each state's setup runs while the previous state is still
	/// current.
	/// </summary>
	GameState _GameState;
	public bool	_IgnoreInput;
	public bool _IsLoading;

	string _CourseName;
	/// <summary>
	/// Current hole, which is also the scene build index passed to LoadLevelAsync. The swipe and
	/// button handlers keep it between 1 and _MaxLevel by wrapping.
	/// </summary>
	int _HoleIndex = 1;
	/// <summary>
	/// Highest unlocked hole, read from and saved to the "Max Hole" PlayerPrefs key. Holes above it
	/// show as locked in the menu.
	/// </summary>
	int _MaxHoleIndex = 1;
	/// <summary>
	/// Strokes on the current hole. It is reset on entering Game, and from 10 on, a ball that comes
	/// to rest loses the hole.
	/// </summary>
	int _HoleScore;

	/// <summary>
	/// Set in Awake, so the most recently awakened controller is the one other scripts reach.
	/// </summary>
	public static MenuController Instance;

	void Awake () 
	{
		Instance = this;
		Application.targetFrameRate = 60;
	}



	void OnEnable ()
	{
		//Subscribe to the Swipe and DoubleTap events
		EasyTouch.On_Swipe += On_Swipe;
		EasyTouch.On_SwipeEnd += On_SwipeEnd;
		EasyTouch.On_DoubleTap += On_DoubleTap;
	}

	void OnDisable ()
	{
		//unsubscribe the events
		UnsubscribeEvent ();
	}

	/// <summary>
	/// Removing a handler that is not subscribed does nothing in C#, so unsubscribing in both
	/// OnDisable and OnDestroy is harmless.
	/// </summary>
	void OnDestroy ()
	{
		//unsubscribe the events
		UnsubscribeEvent ();
	}

	// Unsubscribe function
	void UnsubscribeEvent ()
	{
		EasyTouch.On_Swipe -= On_Swipe;
		EasyTouch.On_SwipeEnd -= On_SwipeEnd;
		EasyTouch.On_DoubleTap -= On_DoubleTap;
	}

	/// <summary>
	/// Only during Game. Update turns _BallAttachmentController by _Direction degrees per frame
	/// while the ball is still, until On_SwipeEnd or Release sets it back to 0.
	/// </summary>
	public void On_Swipe( Gesture gesture)
	{
		if (_GameState == GameState.Game) {
			if (gesture.swipe == EasyTouch.SwipeDirection.Right) {
				_Direction = 1;
			} else if (gesture.swipe == EasyTouch.SwipeDirection.Left) {
				_Direction = -1;
			} else {
				_Direction = 0;
			}
		}
	}

	/// <summary>
	/// In Menu, a right swipe goes to the previous hole and a left swipe to the next, wrapping at
	/// the ends (left from 50 gives 1), then reloads the scene. Up and down swipes change nothing.
	/// </summary>
	public void On_SwipeEnd( Gesture gesture)
	{
		Debug.Log ("On_SwipeEnd");
		if (_GameState == GameState.Menu && !_IsLoading) {
			if (gesture.swipe == EasyTouch.SwipeDirection.Right) {
				_HoleIndex--;
				if (_HoleIndex < 1) {
					_HoleIndex = _MaxLevel;
				}
				StartCoroutine (LoadLevel ());
			} else if (gesture.swipe == EasyTouch.SwipeDirection.Left) {
				_HoleIndex++;
				if (_HoleIndex > _MaxLevel) {
					_HoleIndex = 1;
				}
				StartCoroutine (LoadLevel ());
			}
		} else if (_GameState == GameState.Game) {
			_Direction = 0;
		}
	}

	public void On_DoubleTap( Gesture gesture)
	{
		if (_GameState == GameState.Menu && !_IsLoading) {
			PlayButtonPress ();

		} else if (_GameState == GameState.Game) {
			HitBallButtonPressed ();
		}
	}

	/// <summary>
	/// Power change per second for the arrow buttons. Update raises it by 10 for each second held,
	/// and Release resets it to 10.
	/// </summary>
	float _PowerMod = 10f;

	void Start () 
	{
		Chartboost.cacheInterstitial (CBLocation.Default);
		// Kept across scene loads because LoadLevel replaces the scene for every hole.
		DontDestroyOnLoad(gameObject);
		RequestBanner ();
		RequestInterstitial ();

		_MenuCamera.transform.LookAt (Vector3.zero);
		_MenuCamera.SetActive (true);

		_IsBallMoving = false;
		_IdleTimer = 0;
		_Ball.SetActive (false);
		_BallAttachment.SetActive (false);

		ChangeGameState (GameState.Title);
	}

	/// <summary>
	/// Ignored on a locked hole; LoadLevel sets _IsLocked after each load.
	/// </summary>
	public void PlayButtonPress()
	{

		if (!_IsLocked) {

			ChangeGameState (GameState.Game);
		}
	}

	public void AudioButtonPress()
	{
		// Any volume other than exactly 1 counts as off, so the next press sets it to 1.
		if (AudioListener.volume == 1) {
			AudioListener.volume = 0;
			_SoundText.text = "Sound Off";
		} else {
			AudioListener.volume = 1;
			_SoundText.text = "Sound On";
		}
	}


	/// <summary>
	/// In Game, this steers left until Release. In any other state, it steps to the previous hole,
	/// wrapping from 1 to _MaxLevel, and reloads.
	/// </summary>
	public void LeftButtonPress()
	{
		if (_GameState == GameState.Game) {
			_Direction = -1;
		} else {
			_HoleIndex--;
			if (_HoleIndex < 1) {
				_HoleIndex = _MaxLevel;
			}
			StartCoroutine (LoadLevel ());
		}
	}

	public void RightButtonPress()
	{
		if (_GameState == GameState.Game) {
			_Direction = 1;
		} else {
			_HoleIndex++;
			if (_HoleIndex > _MaxLevel) {
				_HoleIndex = 1;
			}
			StartCoroutine (LoadLevel ());
		}
	}

	/// <summary>
	/// Called when a held button is let go. It stops steering and power change and drops the power
	/// ramp back to its starting rate.
	/// </summary>
	public void Release()
	{
		_Direction = 0;
		_PowerDirection = 0;
		_DownTimer = 0;
		_PowerMod = 10;
	}


	/// <summary>
	/// Keeps the power label and the launcher distance equal to the slider value.
	/// </summary>
	public void OnSliderChanged()
	{
		_PowerText.text = "" + _PowerSlider.value;
		_BallAttachmentController._ArcReactor_Launcher.Distance = _PowerSlider.value;
	}

	public void MenuButtonPressed()
	{
		ChangeGameState (GameState.Menu);
	}

	/// <summary>
	/// Fires only while the ball is at rest. It counts a stroke, hides the aim panel, and starts a
	/// one-second lockout before touch steering in Update takes effect. The idle timer restarts so
	/// the four-second rest check counts from this shot.
	/// </summary>
	public void HitBallButtonPressed()
	{
		Debug.Log ("HitBallButtonPressed");
		if (!_IsBallMoving) {
			_BallAttachmentController.HitBall (_PowerSlider.value);
			_IsBallMoving = true;
			_HoleScore++;
			_ScoreText.text = "" + _HoleScore;

			_GameSubPanel.SetActive (false);

			_NoInputTimer = 1;
			_IdleTimer = 0;
		}

	}

	/// <summary>
	/// Power starts from the slider's current value, so the ramp carries on from what the player
	/// sees.
	/// </summary>
	public void ArrowUpButtonPressed()
	{
		_PowerDirection = 1;
		_PowerValue = _PowerSlider.value;
	}
	public void ArrowDownButtonPressed()
	{
		_PowerDirection = -1;
		_PowerValue = _PowerSlider.value;
	}


	/// <summary>
	/// Shows a loaded interstitial or requests a new one, then moves to the next hole (wrapping to
	/// 1). _AutoPlay makes LoadLevel go straight into Game once the Menu state has loaded the
	/// scene.
	/// </summary>
	public void NextButtonPressed()
	{
		if (interstitial != null && interstitial.IsLoaded()) {
			interstitial.Show ();
		} else {
			RequestInterstitial ();
		}
		_HoleIndex++;
		if (_HoleIndex > _MaxLevel) {
			_HoleIndex = 1;
		}

		_AutoPlay = true;
		ChangeGameState (GameState.Menu);

	}

	/// <summary>
	/// Reloads the same hole through Menu and starts it at once through _AutoPlay.
	/// </summary>
	public void PlayAgainButtonPressed()
	{

		_AutoPlay = true;
		ChangeGameState (GameState.Menu);
	}

	bool _IsBallTouched;
	bool _IsBallMoving;
	bool _IsLocked;
	bool _AutoPlay;

	float _PowerValue;
	float _IdleTimer;
	float _DownTimer;
	float _NoInputTimer;

	int _Direction;
	int _PowerDirection;

	string _Leaderboard;

	public GameObject _MenuCamera;
	public GameObject _Ball;
	public GameObject _BallAttachment;
	public GameObject _Laser;
	public Slider _PowerSlider;
	public HoleController _HoleController;
	public BallAttachmentController _BallAttachmentController;

	public LayerMask _BallLayerMask;


	void Update () 
	{
		// Update is gated here and the menu's gestures by _IsLoading; button methods still run
		// while a level loads.
		if (_IgnoreInput) {
			return;
		}

		switch (_GameState) {

		// A click anywhere on the title screen reads saved progress and opens the menu.
		case GameState.Title:
			if (Input.GetMouseButtonDown (0)) {

				LocalSavesButton ();
			}

			break;
		case GameState.Menu:

			// Orbits the menu camera around the origin at 20 degrees per second.
			_MenuCamera.transform.RotateAround (Vector3.zero, Vector3.up, 20 * Time.deltaTime);

			break;
		case GameState.Game:

			if (!_IsBallMoving) {

				if (_Direction != 0) {
					_BallAttachmentController._Transform.Rotate (0, _Direction, 0);
				}

				// The rate climbs while held. For example, holding up from 50 for two seconds adds
				// about 40 (the rate rises from 10 to 30), giving 90. The value is clamped to 0 to
				// 100.
				if (_PowerDirection == 1) {
					_PowerValue +=_PowerMod * Time.deltaTime;
					_PowerMod += Time.deltaTime * 10;
					if (_PowerValue > 100) {
						_PowerValue = 100;
					}
					_PowerSlider.value = _PowerValue;
					_PowerText.text = ""+Mathf.RoundToInt(_PowerValue);
				} else if (_PowerDirection == -1) {
					_PowerValue -= _PowerMod * Time.deltaTime;
					_PowerMod += Time.deltaTime * 10;
					if (_PowerValue < 0) {
						_PowerValue = 0;
					}
					_PowerSlider.value = _PowerValue;
					_PowerText.text = ""+Mathf.RoundToInt(_PowerValue);
				}
			} else 	{

				// After a shot, a held touch turns _BallAttachmentController 30 degrees per second
				// toward the touched half of the screen, once the lockout has run out.
				if (_NoInputTimer > 0) {
					_NoInputTimer -= Time.deltaTime;
				}
				if (Input.GetMouseButton (0) && _NoInputTimer <= 0) {
					Vector3 mousePos = Input.mousePosition;
					if (mousePos.x < Screen.width / 2) {
						_BallAttachmentController._Transform.Rotate(0, -30 * Time.deltaTime, 0);
					} else {
						_BallAttachmentController._Transform.Rotate(0, 30 * Time.deltaTime, 0);
					}
				}

				// A squared speed of 3 is about 1.73 units per second. The ball must stay at or
				// below it for more than four seconds in a row to end the shot.
				if (_Ball.GetComponent<Rigidbody>().velocity.sqrMagnitude <=3) {
					_IdleTimer += Time.deltaTime;
				} else {
					_IdleTimer = 0;
				}

				if (_IdleTimer > 4) {

					// From the tenth stroke on, coming to rest loses the hole. Otherwise the aim
					// panel returns and the ball is frozen as kinematic for the next shot.
					if (_HoleScore >= 10) {
						IsOutOfBounds ();
					} else {
						if (!_GameSubPanel.activeSelf) {
						Debug.Log ("Was Idle Long Enough");
						_GameSubPanel.SetActive(true);
						_IsBallMoving = false;
						_Ball.GetComponent<Rigidbody>().isKinematic =true;
						_BallAttachmentController.LaunchRays();
						}
					}

				}
			}

			break;

		case GameState.Win:
			
			break;

		case GameState.Lose:
			
			break;

		}
	}


	/// <summary>
	/// Sets up panels, camera and ball for the new state before recording it. Entering Menu always
	/// starts LoadLevel, so it reloads the current hole's scene.
	/// </summary>
	void ChangeGameState(GameState gameState)
	{

		switch (gameState) {

		case GameState.Title:
			_TitlePanel.SetActive (true);
			break;
		case GameState.Login:

			_TitlePanel.SetActive (false);
			_MenuPanel.SetActive (false);
			break;
		case GameState.Menu:

			_MenuPanel.SetActive (true);
			_GamePanel.SetActive (false);
			_GameOverPanel.SetActive (false);
			_TitlePanel.SetActive (false);

			_MenuCamera.SetActive (true);

			_IsBallMoving = false;
			_IdleTimer = 0;
			_Ball.SetActive(false);
			_BallAttachment.SetActive(false);

			StartCoroutine (LoadLevel ());
			break;
		case GameState.Game:
			_GamePanel.SetActive (true);
			_GameSubPanel.SetActive (true);
			_MenuPanel.SetActive (false);
			_GameOverPanel.SetActive (false);
			_HoleScore = 0;
			_ScoreText.text = "" + _HoleScore;

			_MenuCamera.SetActive (false);
			// The ball enters Game as kinematic, the same as when it comes to rest after a shot.
			_Ball.GetComponent<Rigidbody>().isKinematic = true;
			_Ball.SetActive (true);
			_BallAttachment.SetActive (true);
			_BallAttachmentController.Init ();

			_Direction = 0;
			_PowerDirection = 0;
			_DownTimer = 0;

			break;
		case GameState.Win:

			// Win enables Next; Lose disables it, so only Play Again remains.
			_WinImage.sprite = _WinSprite;
			_NextButton.interactable = true;

			_GameOverPanel.SetActive (true);
			_MenuPanel.SetActive (false);
			_GamePanel.SetActive (false);
			_IsBallMoving = false;
			_IdleTimer = 0;
			_Ball.SetActive(false);

			_ScoreTextGameOver.text = "" + _HoleScore;

			break;

		case GameState.Lose:
			_WinImage.sprite = _LoseSprite;
			_NextButton.interactable = false;

			_GameOverPanel.SetActive (true);
			_MenuPanel.SetActive (false);
			_GamePanel.SetActive (false);
			_IsBallMoving = false;
			_IdleTimer = 0;
			_Ball.SetActive(false);

			_ScoreTextGameOver.text = "" + _HoleScore;

			break;
		}

		_GameState = gameState;
	}
		


	int _HoleScoreIndex = 1;

	int _MaxLevel = 50;

	/// <summary>
	/// Loads the scene whose build index is _HoleIndex, polling every fixed update with input
	/// blocked and the loading panel shown. When the load is done, it resets ambient lighting,
	/// shows the best score from the "Hole N" key, and marks the hole locked or playable.
	/// </summary>
	IEnumerator LoadLevel()
	{
		_IsLoading = true;
		_IgnoreInput = true;
		_LoadingPanel.SetActive (true);
		_MenuPanel.SetActive (false);
		Debug.Log ("LoadLevel " + _HoleIndex);
		AsyncOperation load = Application.LoadLevelAsync (_HoleIndex);
		while (!load.isDone) {
			yield return new WaitForFixedUpdate ();
		}
		RenderSettings.ambientLight = Color.white;
		RenderSettings.ambientIntensity = 1;
		_IsLoading = false;
		_IgnoreInput = false;
		_LoadingPanel.SetActive (false);
		_MenuPanel.SetActive (true);
		_LevelText.text = "Level: " + _HoleIndex;

		if (PlayerPrefs.HasKey ("Hole " + _HoleIndex)) {
			int best = PlayerPrefs.GetInt ("Hole " + _HoleIndex);
			_BestText.text = "Best: " + best;
		} else {
			_BestText.text = string.Empty;
		}

		// With _MaxHoleIndex at 3, hole 4 shows "Locked" and PlayButtonPress ignores it.
		if (_HoleIndex <= _MaxHoleIndex) {
			_IsLocked = false;
			_LevelText.text = "Level: " + _HoleIndex + "\n\nDouble Tap To Play\nSwipe For More";
		} else {
			_IsLocked = true;
			_LevelText.text = "Level: " + _HoleIndex + "\n\nLocked";
		}

		// Cleared before use, so only one load after Next or Play Again jumps into Game.
		if (_AutoPlay) {
			_AutoPlay = false;
			ChangeGameState (GameState.Game);
		}

		yield return null;
	}

	/// <summary>
	/// Keeps the lowest stroke count per hole. The first finish stores it, and later finishes
	/// replace it only with a smaller count.
	/// </summary>
	public void IsInGoal()
	{
		if (PlayerPrefs.HasKey ("Hole " + _HoleIndex)) {
			int best = PlayerPrefs.GetInt ("Hole " + _HoleIndex);

			if (_HoleScore < best) {
				PlayerPrefs.SetInt ("Hole " + _HoleIndex, _HoleScore);
			}
		} else {
			PlayerPrefs.SetInt ("Hole " + _HoleIndex, _HoleScore);
		}

		// Unlocks one more hole only when the highest unlocked hole is beaten: finishing hole 3
		// with max 3 makes max 4, while replaying hole 2 changes nothing. The last hole unlocks none.
		if (_HoleIndex + 1  > _MaxHoleIndex && _MaxHoleIndex < _MaxLevel) {
			_MaxHoleIndex++;
			PlayerPrefs.SetInt("Max Hole", _MaxHoleIndex);
		}


		// Writes the best score and any new unlock to disk before the Win screen shows.
		PlayerPrefs.Save ();
		_BallAttachmentController.InGoal (false);
		ChangeGameState (GameState.Win);

	}

	public void IsOutOfBounds()
	{


		_BallAttachmentController.IsOutOfBounds ();
		ChangeGameState (GameState.Lose);

	}
		
	/// <summary>
	/// Resumes at the highest unlocked hole. On first run, it creates "Max Hole" with the value 1.
	/// </summary>
	public void LocalSavesButton()
	{


		if (!PlayerPrefs.HasKey ("Max Hole")) {
			PlayerPrefs.SetInt ("Max Hole", 1);
			PlayerPrefs.Save ();

			_HoleIndex = 1;
			_MaxHoleIndex = 1;

		} else {
			_HoleIndex = PlayerPrefs.GetInt ("Max Hole");

			// A stored value outside 1 to _MaxLevel restarts at hole 1, and the unlocked maximum
			// follows the corrected value.
			if (_HoleIndex < 1 || _HoleIndex > _MaxLevel) {
				_HoleIndex = 1;
			}

			_MaxHoleIndex = _HoleIndex;
		}

		ChangeGameState (GameState.Menu);
	}

	void RequestBanner () 
	{
		// Always uses the Android ad unit for a bottom banner.
		string adUnitId = AdmobBannerAndroid;
		
		// Create a smart banner at the bottom of the screen.
		bannerView = new GoogleMobileAds.Api.BannerView (adUnitId, GoogleMobileAds.Api.AdSize.SmartBanner, GoogleMobileAds.Api.AdPosition.Bottom);
		// Create an empty ad request.
		GoogleMobileAds.Api.AdRequest request = new GoogleMobileAds.Api.AdRequest.Builder ().Build ();
		// Load the banner with the request.
		bannerView.LoadAd (request);
		
		bannerView.Show ();
	}


	GoogleMobileAds.Api.BannerView bannerView;
	GoogleMobileAds.Api.InterstitialAd interstitial;
	public string AdmobBanneriOS;
	public string AdmobBannerAndroid;
	public string AdmobInterstitialiOS;
	public string AdmobInterstitialAndroid;

	/// <summary>
	/// Each call replaces the previous interstitial reference with a new one and starts loading it.
	/// NextButtonPressed shows it once it is loaded.
	/// </summary>
	void RequestInterstitial()
	{
		string adUnitId = AdmobInterstitialAndroid;
		
		// Initialize an InterstitialAd.
		interstitial = new GoogleMobileAds.Api.InterstitialAd (adUnitId);
		
		// Load an interstitial ad.
		GoogleMobileAds.Api.AdRequest request = new GoogleMobileAds.Api.AdRequest.Builder ().Build ();
		interstitial.LoadAd(request);
		
	}

	/// <summary>
	/// Shows a Chartboost interstitial only when one is cached; Start requests the cache.
	/// </summary>
	public void showChartboostInterstitial()
	{
		if (Chartboost.hasInterstitial (CBLocation.Default)) {
			Chartboost.showInterstitial (CBLocation.Default);
		}
	}
}
