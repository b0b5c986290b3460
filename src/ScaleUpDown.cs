using UnityEngine;

public class ScaleUpDown : MonoBehaviour
{
    private Vector3 startScale;
    private Vector3 endScale;
    public float scaleSize = 1.1f;
    public float scaleSpeed = 0.5f;

    // Start is called before the first frame update
    void Start()
    {
        startScale = transform.localScale;
        endScale = transform.localScale * scaleSize;
    }

    // Update is called once per frame
    void Update()
    {
        // The sine is remapped from -1..1 to 0..1, so scale swings between the start size and
        // scaleSize times it.
        transform.localScale = Vector3.Lerp(startScale, endScale
            , 0.5f + (0.5f * Mathf.Sin(Time.time * scaleSpeed)));
    }
}
