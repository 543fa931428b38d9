/*
 * Drives the on-screen reset panel: a "Generating" label that animates while the terrain generator
 * is busy, and a button that raises OnReset. Start wires the button to OnReset. It also shows the
 * canvas when the generator reports OnAllGenerated and hides it again on each reset. Every frame,
 * Update places the label, the usage text and the button at fixed offsets from the canvas's
 * top-left corner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BackMenuButtonPanel : MonoBehaviour
{
    private int multiplier = 1;
    public TextMeshProUGUI generatingTile;
    public TextMeshProUGUI OSMusage;
    public Button button;
    private GenerateTerrain terrainScript;
    public RectTransform canvas;
    public Camera mainCamera;
    public event Action OnReset;
    // Start is called before the first frame update
    void Start()
    {
        button.onClick.AddListener(TaskOnClick);
        terrainScript = GetComponent<GenerateTerrain>();
        terrainScript.OnAllGenerated += ShowButton;
        OnReset += HideButton;
        StartCoroutine(UpdateGenerateButton());
        HideButton();
    }

    /// <summary>
    /// Polls terrainScript.canGenerate every 0.2 s; while it is false the dot count cycles 1, 2, 3,
    /// 1, and once it is true the label hides and the count restarts at one.
    /// </summary>
    IEnumerator UpdateGenerateButton()
    {
        while (true)
        {
            if (!terrainScript.canGenerate)
            {
                generatingTile.enabled = true;
                generatingTile.text = "Generating" + new string('.', multiplier);
                multiplier++;
                if (multiplier == 4)
                {
                    multiplier = 1;
                }
                yield return new WaitForSeconds(0.2f);
            }
            else
            {
                generatingTile.enabled = false;
                multiplier = 1;
                yield return new WaitForSeconds(0.2f);
            }   
        }
    }

    // Update is called once per frame
    void Update()
    {
        UpdateRotationAndPosition();
    }

    void TaskOnClick()
    {
        // Start subscribes HideButton to OnReset, so the event has at least one handler once Start
        // has run.
        OnReset();
    }

    void UpdateRotationAndPosition()
{
    if (mainCamera != null && canvas != null)
    {
        // Offsets are measured from half the canvas size; on a 1920×1080 canvas the label lands at
        // (-840, 440).
        Vector3 labelPosition = new Vector3(-canvas.rect.width / 2 + 120, canvas.rect.height / 2 - 100, 0);
        generatingTile.rectTransform.anchoredPosition = labelPosition;
        Vector3 usagePosition = new Vector3(-canvas.rect.width / 2 + 230, canvas.rect.height / 2 - 62, 0);
        OSMusage.rectTransform.anchoredPosition = usagePosition;
        Vector3 buttonPosition = new Vector3(-canvas.rect.width / 2 + 80, canvas.rect.height / 2 - 50, 0);
        button.GetComponent<RectTransform>().anchoredPosition = buttonPosition;
        button.transform.localRotation = Quaternion.identity;
    }
}

    public void ShowButton()
    {
        canvas.gameObject.SetActive(true);
    }

    public void HideButton()
    {
        canvas.gameObject.SetActive(false);
    }
}
