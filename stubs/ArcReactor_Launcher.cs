// Plain stand-in for the ArcReactor_Launcher effect that draws the aim ray: nothing is drawn, it
// keeps count of the rays it launched until ClearRays, and Distance is their length.
using UnityEngine;

public class ArcReactor_Launcher : MonoBehaviour
{
	public float Distance;
	public int Rays;

	public void LaunchRay()
	{
		Rays++;
	}

	public void ClearRays()
	{
		Rays = 0;
	}
}
