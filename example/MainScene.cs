/*
 * Builds in code the objects the game scripts expect, then keeps references so a host can drive
 * them. Build destroys every root of the active scene and then creates three groups: a menu with
 * two TMP input fields and a Generate button, a 1920×1080 canvas with a back button and two text
 * labels, and a camera that carries the terrain, building, road, map, back-panel and movement
 * scripts. Build wires each script's public fields directly to the objects it has just made.
 * Generate is the way in for a host: it takes the same path as a user who types into the two
 * fields and clicks.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// What Unity's scene holds: the main camera with the scripts, the main menu with its inputs and
/// Generate button, and the canvas with the back button and its labels, wired as in the editor.
/// </summary>
public class MainScene
{
    public GameObject MainCamera;
    public GameObject MainMenu;
    public GameObject Canvas;
    public GenerateTerrain Terrain;
    public TMP_InputField LatitudeInput;
    public TMP_InputField LongitudeInput;
    public Button GenerateButton;
    public Button BackButton;
    public TextMeshProUGUI GeneratingTile;
    public TextMeshProUGUI OSMusage;

    // Takes whatever the scene held out of it and builds the scene anew
    public static MainScene Build()
    {
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            // Destroying each root takes its children with it, so calling Build a second time
            // leaves one set of these objects instead of two.
            Object.Destroy(root);
        }

        MainScene scene = new MainScene();

        scene.MainMenu = new GameObject("MainMenu");
        scene.MainMenu.AddComponent<MainMenuDialog>();
        scene.LatitudeInput = AddChild(scene.MainMenu, "LatitudeInput").AddComponent<TMP_InputField>();
        scene.LongitudeInput = AddChild(scene.MainMenu, "LongitudeInput").AddComponent<TMP_InputField>();
        GameObject generateButton = AddChild(scene.MainMenu, "GenerateButton");
        scene.GenerateButton = generateButton.AddComponent<Button>();
        GenerateButton generateButtonScript = generateButton.AddComponent<GenerateButton>();
        // The script gets the same Button, menu and input fields that the MainScene fields hold,
        // so text set through LatitudeInput is the text that the script's lattitudeInput holds.
        generateButtonScript.button = scene.GenerateButton;
        generateButtonScript.MainMenu = scene.MainMenu;
        generateButtonScript.lattitudeInput = scene.LatitudeInput;
        generateButtonScript.longitudeInput = scene.LongitudeInput;

        // The type is passed to the constructor so the canvas gets a RectTransform instead of a
        // plain Transform. Without it, the cast below would throw an InvalidCastException.
        scene.Canvas = new GameObject("Canvas", typeof(RectTransform));
        RectTransform canvas = (RectTransform)scene.Canvas.transform;
        canvas.sizeDelta = new Vector2(1920, 1080);
        // Each UI child also gets a RectTransform, so it can be laid out on the canvas like the
        // canvas itself.
        scene.BackButton = AddChild(scene.Canvas, "BackButton", typeof(RectTransform)).AddComponent<Button>();
        scene.GeneratingTile = AddChild(scene.Canvas, "GeneratingTile", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        scene.OSMusage = AddChild(scene.Canvas, "OSMusage", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        // The label starts with its attribution text already set, and Program's show command
        // prints that text.
        scene.OSMusage.text = "© OpenStreetMap contributors";

        scene.MainCamera = new GameObject("Main Camera");
        // This is where the camera starts, before CameraMovement moves it. A show command given
        // before any hold or look command reports (0.0, 1.0, -10.0).
        scene.MainCamera.transform.position = new Vector3(0, 1, -10);
        Camera camera = scene.MainCamera.AddComponent<Camera>();
        scene.Terrain = scene.MainCamera.AddComponent<GenerateTerrain>();
        scene.Terrain.terrainMaterial = new Material(Shader.Find("Standard"));
        // GenerateTerrain is given the button's GameObject, not its Button component.
        // GenerateButton, above, gets the component.
        scene.Terrain.button = generateButton;
        scene.Terrain.MainMenu = scene.MainMenu;
        // GenerateBuildings and CameraMovement, below, both get the mask of the layer named
        // Terrain.
        scene.MainCamera.AddComponent<GenerateBuildings>().terrainLayerMask = LayerMask.GetMask("Terrain");
        scene.MainCamera.AddComponent<GenerateRoads>();
        scene.MainCamera.AddComponent<AssignMapToTile>();
        BackMenuButtonPanel backPanel = scene.MainCamera.AddComponent<BackMenuButtonPanel>();
        backPanel.generatingTile = scene.GeneratingTile;
        backPanel.OSMusage = scene.OSMusage;
        backPanel.button = scene.BackButton;
        backPanel.canvas = canvas;
        // The panel is given the Camera component, not the camera's GameObject.
        backPanel.mainCamera = camera;
        scene.MainCamera.AddComponent<CameraMovement>().terrainLayerMask = LayerMask.GetMask("Terrain");

        return scene;
    }

    // Types both fields and clicks Generate
    public void Generate(string latitude, string longitude)
    {
        // The text is set directly on the fields, so no typing or edit events come before the
        // click.
        LatitudeInput.text = latitude;
        LongitudeInput.text = longitude;
        // UnityEvent.Invoke runs every listener on the button directly. It doesn't check whether
        // the button is interactable or active.
        GenerateButton.onClick.Invoke();
    }

    private static GameObject AddChild(GameObject parent, string name, params System.Type[] components)
    {
        // The component types go to the constructor, so a child made for the canvas has its
        // RectTransform from the start. SetParent keeps the child's world position.
        GameObject child = new GameObject(name, components);
        child.transform.SetParent(parent.transform);
        return child;
    }
}
