using UnityEngine;

// Holds the latitude and longitude typed in the main menu, as text, until GenerateTerrain reads them
public class MainMenuDialog : MonoBehaviour
{
    public string lat;
    public string lon;
}
