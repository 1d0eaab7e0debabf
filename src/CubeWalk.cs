/*
 * Rolls a cube over its edge in 90-degree flips on a fixed timer and turns it red while an audio
 * source is loud. FlipRight starts PerformFlip every flipDelay seconds unless a flip is still
 * running. PerformFlip rotates about a pivot on the lower edge, snaps the angles to multiples of
 * 90 and moves the pivot for the next flip.
 */
using System.Collections;
using UnityEngine;
[RequireComponent(typeof(Renderer))]
public class CubeWalk : MonoBehaviour
{
    [Header("Flip Settings")]
    public float flipDelay = 0.5f;
    public float sensitivity = 15f;

    [Header("Audio Settings")]
    public AudioSource audioSource;

    [Header("Materials")]
    public Material blackMaterial;
    public Material redMaterial;

    private bool isFlipping = false;
    /// <summary>
    /// A positive rotation about -Z turns the cube clockwise as seen from +Z, tipping it toward +X
    /// over the pivot edge.
    /// </summary>
    private Vector3 rotationAxis = new Vector3(0, 0, -1);
    private Vector3 pivot;
    private float[] samples = new float[64];

    private Renderer rend;

    private void Start()
    {
        // The pivot is the bottom edge on the +X side, half the scale away from the centre on each
        // axis; for a unit cube at the origin it is (0.5, -0.5, 0.5).
        pivot = transform.position + new Vector3(transform.localScale.x / 2, -transform.localScale.y / 2, transform.localScale.z / 2);
        rend = GetComponent<Renderer>();
        rend.material = blackMaterial;
        StartCoroutine(FlipRight());
    }

    private void Update()
    {
        float volume = GetAudioVolume();
        float loudness = Mathf.Clamp01(volume * sensitivity);

        if (loudness > 0.1f) rend.material = redMaterial;
        else rend.material = blackMaterial;
    }

    private float GetAudioVolume()
    {
        if (audioSource == null) return 0f;
        audioSource.GetOutputData(samples, 0);

        float sum = 0f;
        for (int i = 0; i < samples.Length; i++) sum += Mathf.Abs(samples[i]);
        return sum / samples.Length;
    }

    private IEnumerator FlipRight()
    {
        while (true)
        {
            yield return new WaitForSeconds(flipDelay);

            // If a flip takes longer than flipDelay, the next tick skips instead of running two
            // rotations at once.
            if (!isFlipping)
            {
                isFlipping = true;
                StartCoroutine(PerformFlip());
            }
        }
    }
    private IEnumerator PerformFlip()
    {
        float rotationAmount = 90f;
        // The per-frame step is fixed from the frame time when the flip starts: flipDelay 0.5 and
        // a 0.02 s frame give 3.6 degrees per frame, or 25 frames per flip.
        float rotationSpeed = (rotationAmount / flipDelay) * Time.deltaTime;
        float totalRotation = 0f;

        while (totalRotation < rotationAmount)
        {
            // The last step is trimmed so the total is exactly 90 degrees.
            float step = Mathf.Min(rotationSpeed, rotationAmount - totalRotation);
            transform.RotateAround(pivot, rotationAxis, step);
            totalRotation += step;
            yield return null;
        }

        // Adjust to perfectly aligned rotation
        Vector3 rightAngleRotation = new Vector3(
            Mathf.Round(transform.eulerAngles.x / 90) * 90,
            Mathf.Round(transform.eulerAngles.y / 90) * 90,
            Mathf.Round(transform.eulerAngles.z / 90) * 90
        );
        // Snapping removes drift from the float steps, so the cube stays axis-aligned over many
        // flips.
        transform.eulerAngles = rightAngleRotation;

        // Recalculate pivot
        pivot = transform.position + new Vector3(transform.localScale.x / 2, -transform.localScale.y / 2, transform.localScale.z / 2);
        // The pivot was just recomputed from the new position, so the next flip rolls over the
        // next edge. Clearing the flag lets FlipRight start another flip.
        isFlipping = false;
    }
}
