// The example host: does the Unity player's part and no more. It puts Bootstrap on a GameObject,
// then reads commands from standard input, one a line, runs frames through the engine stand-in and,
// after each command, prints the screen: the texts drawn in the last frame and the camera.
using System;
using System.Globalization;
using CitySim;
using UnityEngine;

new GameObject("Bootstrap").AddComponent<Bootstrap>();
string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    switch (words[0])
    {
        case "frames":
            for (int i = int.Parse(words[1]); i > 0; i--) Engine.Frame();
            break;
        case "key":
            var key = Key(words[1]);
            Engine.SetKey(key, true);
            Engine.Frame();
            Engine.SetKey(key, false);
            break;
        case "hold":
            Engine.SetKey(Key(words[1]), true);
            break;
        case "release":
            Engine.SetKey(Key(words[1]), false);
            break;
        case "mouse":
            Engine.SetPointer(Number(words[1]), Number(words[2]));
            Engine.Frame();
            break;
        case "click":
            int button = words.Length > 1 ? int.Parse(words[1]) : 0;
            Engine.SetButton(button, true);
            Engine.Frame();
            Engine.SetButton(button, false);
            Engine.Frame();
            break;
        case "drag":
            int dragged = int.Parse(words[1]);
            float dx = Number(words[2]), dy = Number(words[3]);
            Engine.SetButton(dragged, true);
            Engine.SetPointer(Input.mousePosition.x + dx, Input.mousePosition.y + dy);
            Engine.SetAxis("Mouse X", dx);
            Engine.SetAxis("Mouse Y", dy);
            Engine.Frame();
            Engine.SetButton(dragged, false);
            break;
        case "wheel":
            Engine.SetAxis("Mouse ScrollWheel", Number(words[1]));
            Engine.Frame();
            break;
        default:
            Console.WriteLine($"unknown command: {words[0]}");
            continue;
    }
    Console.WriteLine($"> {line}");
    foreach (var text in Engine.Texts) Console.WriteLine($"  {text}");
    var cam = Camera.main;
    if (cam != null)
        Console.WriteLine($"  camera at {cam.transform.position} looking {cam.transform.rotation * Vector3.forward}");
}

static KeyCode Key(string name) => Enum.Parse<KeyCode>(name);
static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);
