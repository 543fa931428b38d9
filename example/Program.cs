/*
 * Runs the built scene as a text console on standard input. After Build, the loop runs once for
 * zero seconds. It then reads lines until end of input or "quit", splits each line on single
 * spaces into a command and its arguments, and after every command runs the loop once more for
 * zero seconds. RunCommand turns generate, run, hold, look, back and show into calls on the scene
 * and on the Input class's host setters. Format, argument and enum errors are caught for each line
 * and printed with the command name, so a bad line doesn't end the session. Show and ShowChildren
 * print positions, labels, tiles and child objects, with numbers in the invariant culture.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start: builds the scene, runs one frame, then takes one command a line and runs the player
/// loop between them.
/// </summary>
public static class Program
{
    /// <summary>
    /// Parsing and printing both use this culture, so "0.5" is read and written with a dot on a
    /// machine of any locale.
    /// </summary>
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    public static void Main()
    {
        MainScene scene = MainScene.Build();
        // This zero-second pass comes before the first command, and another one follows each
        // command below. Whatever a command starts therefore gets a pass before the next line is
        // read.
        PlayerLoop.Run(0f);

        string line;
        // ReadLine gives null at end of input, which ends the session just as "quit" does.
        while ((line = Console.ReadLine()) != null)
        {
            // Splitting on single spaces makes empty words. For example, "run  2" gives ["run",
            // "", "2"], and float.Parse("") then throws a FormatException. An empty line gives
            // [""], which falls to the unknown-command message.
            string[] words = line.Trim().Split(' ');
            if (words[0] == "quit")
            {
                break;
            }

            // The filter catches three kinds of error. A missing argument, as in "run" alone,
            // throws IndexOutOfRangeException. A number that won't parse throws FormatException. A
            // key name that isn't in KeyCode, as in "hold Q 1", throws ArgumentException from
            // Enum.Parse.
            try
            {
                RunCommand(scene, words);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                Console.WriteLine($"{words[0]}: {e.Message}");
            }
            PlayerLoop.Run(0f);
        }
    }

    private static void RunCommand(MainScene scene, string[] words)
    {
        switch (words[0])
        {
            case "generate":
                // Missing coordinates become empty strings, so "generate" alone still clicks the
                // button with both fields empty.
                scene.Generate(words.Length > 1 ? words[1] : "", words.Length > 2 ? words[2] : "");
                break;
            case "run":
                PlayerLoop.Run(float.Parse(words[1], Invariant));
                break;
            case "hold":
                // The key is held for the whole run and released afterwards. For example, "hold W
                // 2" keeps W down for a two-second run.
                KeyCode key = Enum.Parse<KeyCode>(words[1]);
                Input.SetKey(key, true);
                PlayerLoop.Run(float.Parse(words[2], Invariant));
                Input.SetKey(key, false);
                break;
            case "look":
                // Mouse button 2, the middle button, is held while the axes carry the given
                // deltas. Afterwards both axes are set back to 0, so later runs don't keep turning
                // the camera.
                Input.SetAxis("Mouse X", float.Parse(words[1], Invariant));
                Input.SetAxis("Mouse Y", float.Parse(words[2], Invariant));
                Input.SetMouseButton(2, true);
                PlayerLoop.Run(float.Parse(words[3], Invariant));
                Input.SetMouseButton(2, false);
                Input.SetAxis("Mouse X", 0f);
                Input.SetAxis("Mouse Y", 0f);
                break;
            case "back":
                // activeInHierarchy is false if the button or any of its parents is inactive. In
                // that case the command prints a message and doesn't invoke the button.
                if (!scene.BackButton.gameObject.activeInHierarchy)
                {
                    Console.WriteLine("back: the back button is hidden");
                    break;
                }
                Console.WriteLine("back: clicked");
                scene.BackButton.onClick.Invoke();
                break;
            case "show":
                // The remaining words are joined with single spaces, so a name with spaces works.
                // For example, "show Main Camera" looks up "Main Camera".
                if (words.Length > 1)
                {
                    ShowChildren(string.Join(" ", words.Skip(1)));
                }
                else
                {
                    Show(scene);
                }
                break;
            default:
                Console.WriteLine($"unknown command: {words[0]} (generate, run, hold, look, back, show, quit)");
                break;
        }
    }

    private static void Show(MainScene scene)
    {
        Transform camera = scene.MainCamera.transform;
        // The angles come from eulerAngles, so each is printed in [0, 360). A small turn to the
        // left therefore shows as about 359.
        Console.WriteLine($"camera: position {Format(camera.position)} rotation {Format(camera.rotation.eulerAngles)}");
        Console.WriteLine($"Canvas: active {scene.Canvas.activeSelf}");
        Console.WriteLine($"GeneratingTile: enabled {scene.GeneratingTile.enabled} text \"{scene.GeneratingTile.text}\"");
        Console.WriteLine($"OSMusage: enabled {scene.OSMusage.enabled} text \"{scene.OSMusage.text}\"");
        Console.WriteLine($"tiles: {scene.Terrain.Tiles.Count}");

        foreach (Tile tile in scene.Terrain.Tiles)
        {
            Mesh mesh = tile.Plane.GetComponent<MeshFilter>().mesh;
            float[] heights = Heights(mesh, tile.Plane.transform);
            Texture texture = tile.Plane.GetComponent<MeshRenderer>().material.mainTexture;
            // Trailing digits and dots are trimmed so that numbered children group together. For
            // example, "Building12" and "Building3" both become "Building", which is printed as
            // "Building 2".
            string children = string.Join(", ", Enumerable.Range(0, tile.Plane.transform.childCount)
                .Select(i => tile.Plane.transform.GetChild(i).gameObject.name.TrimEnd("0123456789.".ToCharArray()))
                .GroupBy(name => name)
                .Select(group => $"{group.Key} {group.Count()}"));
            // lowest and highest are the world heights of the vertices that the mesh's triangles
            // use. A tile with no children prints "none".
            Console.WriteLine($"{tile.Plane.name} index ({tile.indexOfTile.X}, {tile.indexOfTile.Y}): position {Format(tile.Plane.transform.position)} " +
                $"vertices {mesh.vertexCount} lowest {heights.Min().ToString("F1", Invariant)} highest {heights.Max().ToString("F1", Invariant)} " +
                $"texture {(texture == null ? "none" : $"{texture.width}x{texture.height}")} children: {(children == "" ? "none" : children)}");
        }
    }

    private static void ShowChildren(string name)
    {
        GameObject parent = GameObject.Find(name);
        if (parent == null)
        {
            Console.WriteLine($"show: no object named {name}");
            return;
        }

        for (int i = 0; i < parent.transform.childCount; i++)
        {
            GameObject child = parent.transform.GetChild(i).gameObject;
            MeshFilter meshFilter = child.GetComponent<MeshFilter>();
            LineRenderer line = child.GetComponent<LineRenderer>();
            // A mesh is checked first. A line with no points is handled on its own, because the
            // branch after it reads GetPosition(0) and GetPosition(positionCount − 1).
            if (meshFilter != null)
            {
                float[] heights = Heights(meshFilter.mesh, child.transform);
                Console.WriteLine($"{child.name}: vertices {meshFilter.mesh.vertexCount} lowest {heights.Min().ToString("F1", Invariant)} highest {heights.Max().ToString("F1", Invariant)}");
            }
            else if (line != null && line.positionCount == 0)
            {
                Console.WriteLine($"{child.name}: points 0");
            }
            else if (line != null)
            {
                Console.WriteLine($"{child.name}: points {line.positionCount} width {line.startWidth.ToString(Invariant)} colour {Format(line.startColor)} " +
                    $"first {Format(line.GetPosition(0))} last {Format(line.GetPosition(line.positionCount - 1))}");
            }
            else
            {
                Console.WriteLine(child.name);
            }
        }
    }

    // The world heights of the vertices the mesh's triangles use
    private static float[] Heights(Mesh mesh, Transform transform)
    {
        Vector3[] vertices = mesh.vertices;
        // Every index in triangles is read, so a vertex shared by several triangles appears once
        // per use. This doesn't change Min or Max. A vertex that no triangle uses is left out.
        return mesh.triangles.Select(index => transform.TransformPoint(vertices[index]).y).ToArray();
    }

    private static string Format(Vector3 v)
    {
        // Each component is printed with one decimal. For example, (0, 1, -10) prints as "(0.0,
        // 1.0, -10.0)".
        return string.Format(Invariant, "({0:F1}, {1:F1}, {2:F1})", v.x, v.y, v.z);
    }

    private static string Format(Color c)
    {
        // Colours are printed with two decimals per channel, with alpha last.
        return string.Format(Invariant, "({0:F2}, {1:F2}, {2:F2}, {3:F2})", c.r, c.g, c.b, c.a);
    }
}
