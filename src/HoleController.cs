/*
 * Becomes the menu's current hole each time it is enabled, so ball placement reads its _Start.
 */
using UnityEngine;

public class HoleController : MonoBehaviour
{
    public Transform _Start;
    public Transform _Goal;

    private void OnEnable()
    {
        MenuController.Instance._HoleController = this;
    }

}
