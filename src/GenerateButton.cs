using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Button used to handle the transition from UI to world gen state
public class GenerateButton : MonoBehaviour
{
    public Button button;
    public GameObject MainMenu;
    public TMP_InputField lattitudeInput;
    public TMP_InputField longitudeInput;
    private MainMenuDialog menuScript;

    public event System.Action OnGeneratePressed;
    void Start()
    {
        button.onClick.AddListener(TaskOnClick);
        // MainMenu must carry a MainMenuDialog component.
        menuScript = MainMenu.GetComponent<MainMenuDialog>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    // Used at the button click, takes input lattitude and longitude, then passed this information to faccade manager through mainmenu dialog
    void TaskOnClick()
    {
        // The raw text is passed on unparsed.
        menuScript.lat = lattitudeInput.text;
        menuScript.lon = longitudeInput.text;
        // At least one listener must subscribe before a click, or this call throws.
        OnGeneratePressed();
    }
}
