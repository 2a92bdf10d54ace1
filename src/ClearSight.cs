/*
 * Makes whatever blocks the line from this object toward the ball fade out. Each frame, a ray
 * along this object's forward axis marks every renderer it hits transparent. It adds
 * AutoTransparent where that component is missing.
 */
using UnityEngine;

public class ClearSight : MonoBehaviour
{
    public LayerMask _LayerMask;

    public float DistanceToPlayer = 5.0F;

    void Start()
    {
        // The distance is measured once here, so the ray length does not follow the ball if it
        // moves.
        DistanceToPlayer = Vector3.Distance(transform.position, MenuController.Instance._Ball.transform.position);
    }

    // Update is called once per frame
    void Update()
    {
        RaycastHit[] hits = Physics.RaycastAll(transform.position, transform.forward, DistanceToPlayer, _LayerMask);
        foreach (RaycastHit hit in hits)
        {
            Renderer r = hit.collider.GetComponent<Renderer>();
            if (r == null)
                continue;

            AutoTransparent at = r.GetComponent<AutoTransparent>();
            if (at == null)
                at = r.gameObject.AddComponent<AutoTransparent>();

            at.BeTransparent();
        }
    }
}
