/*
 * Moves the attached transform's local position toward an accumulated force vector: ShakeScreen
 * adds any vector, ShakeScreenRandom adds one push along an axis. Update lerps toward currentForce
 * by shakeTime and, once shakeTime exceeds 0.2, clears the force so the transform eases back to
 * its local origin.
 */
using UnityEngine;

public class ScreenShake : MonoBehaviour
{
    Vector3 currentForce = Vector3.zero;
    float shakeTime = 0f;

    public void ShakeScreen(Vector3 forceAmount)
    {
        currentForce += forceAmount;
    }

    public void ShakeScreenRandom(float forceAmount)
    {
        int decided = Random.Range(0, 100);

        // Range(0, 100) picks a direction: 76–99 right, 51–75 left, 26–50 up, 0–25 down.
        if(decided > 75)
        {
            currentForce += new Vector3(forceAmount, 0f, 0f);
        }
        else if(decided > 50)
        {
            currentForce += new Vector3(-forceAmount, 0f);
        }
        else if(decided > 25)
        {
            currentForce += new Vector3(0f, forceAmount, 0f);
        }
        else
        {
            currentForce += new Vector3(0f, -forceAmount, 0f);
        }
    }

    private void Update()
    {
        transform.localPosition = Vector3.Lerp(transform.localPosition, currentForce, shakeTime);

        if(shakeTime <= 0.2f)
            shakeTime += Time.deltaTime;
        else
        {
            shakeTime -= Time.deltaTime;
            currentForce = Vector3.zero;
        }

        shakeTime = Mathf.Clamp(shakeTime, 0f, 1f);
    }
}
