/*
 * Collisions report a wall hit, with the force-field flag, to _BallAttachmentController through
 * MenuController.Instance. Triggers play the clip on the entering object's AudioSource.
 */
using UnityEngine;

public class SoundController : MonoBehaviour 
{
	public AudioClip _AudioClip;
	public bool _IsForceField;

	void OnCollisionEnter (Collision collision)
	{
		MenuController.Instance._BallAttachmentController.HitWall (_IsForceField);
	}

	void OnTriggerEnter (Collider other)
	{
		if (other.gameObject.GetComponent<AudioSource>()) {
			other.gameObject.GetComponent<AudioSource>().PlayOneShot (_AudioClip);
		}

	}
}
