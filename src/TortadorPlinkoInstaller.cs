/*
 * Runs a simulated installer screen that fills a progress bar with status messages, then shows a
 * loaded screen and hides the canvas. The sequence starts from the UI button, and the item toggle
 * reaches the same listener by invoking that button's click. InstallSequence hides the button
 * first, which keeps it hidden for the rest of the run.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;

public class TortadorPlinkoInstaller : MonoBehaviour
{
    [Header("UI Elements")]
    public GameObject rootCanvas;
    public GameObject installerUI;
    public GameObject loadedUI;
    public Slider progressBar;
    public TextMeshProUGUI statusText;
    public Button startButton;

    public AudioSource bgm;

    [Header("Setup Control")]
    public GameObject disableOnStart;

    private readonly string[] messages = new string[]
    {
        "Initializing Installer...",
        "Decrypting Payload...",
        "Installing Tortador-Kernel...",
        "Configuring Quantum Drivers...",
        "Patching BIOS...",
        "Finalizing Setup..."
    };

    private ItemToggle itemToggle;
    private bool recentlyPressed = false;

    private void Start()
    {
        // Get the ItemToggle component
        itemToggle = GetComponent<ItemToggle>();

        // Hide loaded UI initially
        installerUI.SetActive(true);
        loadedUI.SetActive(false);
        rootCanvas.SetActive(true);

        // Set up the normal UI button just in case
        startButton.onClick.AddListener(() => StartCoroutine(InstallSequence()));
    }

    private void Update()
    {
        // Check if the ItemToggle has been grabbed
        if (itemToggle != null && itemToggle.toggleImpulse && !recentlyPressed && startButton.gameObject.activeSelf)
        {
            // The cooldown blocks repeated presses, and the hidden button any press once the
            // sequence has started.
            StartCoroutine(PressCooldown());

            Debug.Log("[Installer] Grab press detected - starting installer.");

            // Simulate hitting the UI button
            startButton.onClick.Invoke();
        }
    }

    private IEnumerator PressCooldown()
    {
        recentlyPressed = true;
        yield return new WaitForSeconds(0.5f); // wait 0.5 seconds
        recentlyPressed = false;
    }

    private IEnumerator InstallSequence()
    {
        if (disableOnStart != null)
            disableOnStart.SetActive(false);

        startButton.gameObject.SetActive(false);
        bgm.Play();

        float progress = 0f;
        int msgIndex = 0;

        while (progress < 100f)
        {
            // Progress rises by a random 1 to 4 every 0.3 seconds, so a run takes about 25 to 100
            // steps, and the last step may push it past 100.
            progress += Random.Range(1f, 4f);
            progressBar.value = progress / 100f;

            // Message i appears once progress reaches (i + 1) sixths of 100, so the first appears
            // at about 16.7. Only one message advances per step, so a big jump falls behind and
            // catches up over the next steps.
            if (progress >= ((msgIndex + 1) * (100f / messages.Length)) && msgIndex < messages.Length)
                statusText.text = messages[msgIndex++];

            yield return new WaitForSeconds(0.3f);
        }

        installerUI.SetActive(false);
        loadedUI.SetActive(true);
        // The loaded screen stays up for 3 seconds before the whole canvas is turned off.
        yield return new WaitForSeconds(3f);
        rootCanvas.SetActive(false);

        Debug.Log("Tortador-OS fully initialized. Canvas off.");
    }
}
