/*
 * Pulls each rigidbody inside its trigger toward its own centre, scaled by its own mass.
 */
using UnityEngine;

public class GravityController : MonoBehaviour
{
	private Rigidbody _Rigidbody;
	private Transform _Transform;

	void Start()
	{
		_Rigidbody = GetComponent<Rigidbody>();
		_Transform = transform;
	}

	private void OnTriggerStay(Collider other)
	{
		if(other.GetComponent<Rigidbody>() == null)
			return;

		Vector3 difference = _Transform.position - other.transform.position;
		// Dividing by the squared distance leaves a pull of length 1/distance: at 2 units it is
		// half its strength at 1 unit.
		other.GetComponent<Rigidbody>().AddForce((difference / difference.sqrMagnitude) * _Rigidbody.mass);
	}
}
