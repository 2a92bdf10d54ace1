/*
 * Keeps its object alive across scene loads and does nothing else.
 */
using UnityEngine;

public class BallController : MonoBehaviour
{
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
