/*
 * Keeps an aiming rig on the ball and drives the ball's shots and sounds. Awake caches the audio
 * sources, child camera and arc launcher. LateUpdate then copies the ball's position onto the rig
 * each frame without changing the rig's rotation, so the rig's yaw is the aim direction. Init puts
 * the ball at the current hole's start and launches the aim rays. HitBall clears the rays and
 * shoots the ball along the rig's yaw. InGoal, HitWall and IsOutOfBounds play the matching sounds.
 */
using UnityEngine;

public class BallAttachmentController : MonoBehaviour
{
    public Transform    _Transform;
    public Transform    _BallTransform;
    public Rigidbody    _BallRigidBody;
    public AudioSource  _BallAudioSource;
    public AudioSource  _BallAttachmentAudioSource;
    public AudioClip    _BallHit;
    public AudioClip    _BallInGoal;
    public AudioClip    _Ah;
    public AudioClip    _Applause;
    public AudioClip    _Zap;
    public Camera       _Camera;
    public LayerMask    _ArrowLayer;
    public GameObject   _Explosion;
    public float        _Timer;

    public ArcReactor_Launcher _ArcReactor_Launcher;

    public PhysicMaterial _BallMaterial;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);

        _Transform           = transform;
		// _BallTransform must already be set in the Inspector, since Awake reads from it before
		// any other setup.
		_BallAudioSource     = _BallTransform.GetComponent<AudioSource>();
		_BallAttachmentAudioSource = GetComponent<AudioSource>();
		_Camera              = GetComponentInChildren<Camera>();
        _ArcReactor_Launcher = GetComponent<ArcReactor_Launcher>();
    }

    private void LateUpdate()
    {
        // Only the position is copied, so turning the ball never changes the aim.
        _Transform.position = _BallTransform.position;
    }

    private void OnEnable()
    {

    }

    public void Init()
    {
        // Without a menu instance nothing is reset: the ball stays hidden or where it was.
        if (MenuController.Instance == null)
            return;

		// The ball stays muted until HitBall restores the volume to 1.
		_BallAudioSource.volume = 0;
		_BallTransform.gameObject.SetActive(true);
        if (MenuController.Instance._HoleController != null)
        {
            _BallTransform.position = MenuController.Instance._HoleController._Start.position;
            _BallTransform.rotation = MenuController.Instance._HoleController._Start.rotation;
        }
        _Transform.position = _BallTransform.position;

        // Keeping only the y and w components turns the rig about the vertical axis and drops any
        // tilt of the start point.
        _Transform.rotation = new Quaternion(0, _BallTransform.rotation.y, 0, _BallTransform.rotation.w);

        if (_ArcReactor_Launcher == null)
            _ArcReactor_Launcher = GetComponent<ArcReactor_Launcher>();
        
        _ArcReactor_Launcher.LaunchRay();
        _BallMaterial.bounciness = 1;
    }

    public void LaunchRays()
    {
        _ArcReactor_Launcher.LaunchRay();
    }

    public void AlignToHole(Transform holePosition)
    {
        _Transform.LookAt(holePosition);
        _Transform.rotation = new Quaternion(0, _Transform.rotation.y, 0, _Transform.rotation.w);
    }

    public void HitBall(float amount)
    {
        Debug.Log("HitBall " + amount);
        _BallMaterial.bounciness = 1;
        _BallAudioSource.volume = 1;
        _BallAudioSource.PlayOneShot(_BallHit);
		_BallRigidBody.isKinematic = false;

        // Flattening and then normalising keeps a tilted rig from weakening the shot; an amount of
        // 5 gives an impulse of length 10, all of it horizontal.
        Vector3 force = _Transform.forward;
        force.y = 0;
        _BallRigidBody.AddForce(force.normalized * amount * 2, ForceMode.Impulse);

        _ArcReactor_Launcher.ClearRays();
        _Timer = 3;
    }

    public void InGoal(bool holeInOne)
    {
		_BallRigidBody.isKinematic = true;
        _BallAttachmentAudioSource.PlayOneShot(_BallInGoal);
        if (holeInOne)
        {
            _BallAttachmentAudioSource.PlayOneShot(_Applause);
        }
    }

    public void HitWall(bool isForceField)
    {
        // Skipping while a clip plays stops rapid repeated contacts from stacking sounds.
        if (!_BallAudioSource.isPlaying)
        {
            if (isForceField)
                _BallAudioSource.PlayOneShot(_Zap);
            else
                _BallAudioSource.PlayOneShot(_BallHit);
        }
    }

    public void IsOutOfBounds()
    {
        _BallAttachmentAudioSource.PlayOneShot(_Ah);
        Instantiate(_Explosion, _BallTransform.position, Quaternion.identity);
    }

    bool IsInLayerMask(GameObject obj, LayerMask layerMask)
    {
        // Turns the layer index into its mask bit: layer 8 becomes 256, which is then tested
        // against the mask.
        var objLayer = 1 << obj.layer;
        if ((layerMask.value & objLayer) > 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

}
