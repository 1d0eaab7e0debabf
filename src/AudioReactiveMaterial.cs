/*
 * Swaps a renderer between two materials every frame according to how loud an audio source is. It
 * takes the mean absolute value of 64 output samples, scales it by sensitivity and compares the
 * result with a fixed cutoff.
 */
using UnityEngine;
[RequireComponent(typeof(Renderer))]
public class AudioReactiveMaterial : MonoBehaviour
{
    [Header("Audio Settings")]
    public float sensitivity = 15f;
    public AudioSource audioSource;

    [Header("Materials")]
    public Material idleMaterial;
    public Material activeMaterial;

    private Renderer rend;
    private float[] samples = new float[64];

    private void Start()
    {
        rend = GetComponent<Renderer>();
        if (idleMaterial != null) rend.material = idleMaterial;
    }

    private void Update()
    {
        float volume = GetAudioVolume();
        // With sensitivity 15, the active material shows once the mean absolute sample passes
        // about 0.0067, since 0.0067 × 15 ≈ 0.1. A null source returns 0 and keeps the idle
        // material.
        float loudness = Mathf.Clamp01(volume * sensitivity);

        if (loudness > 0.1f)
        {
            if (activeMaterial != null) rend.material = activeMaterial;
        }
        else
        {
            if (idleMaterial != null) rend.material = idleMaterial;
        }
    }

    private float GetAudioVolume()
    {
        if (audioSource == null) return 0f;
        audioSource.GetOutputData(samples, 0);

        float sum = 0f;
        for (int i = 0; i < samples.Length; i++) sum += Mathf.Abs(samples[i]);
        return sum / samples.Length;
    }
}
