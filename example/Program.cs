// Does the part of the editor's "Menu" and "Game" scenes and of the engine: builds the scenes in
// code, steps the frames in real time until Application.Quit, reads keys from standard input
// (a, d, space, Esc) and prints a text view whenever it changes.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

Scenes.Register();
SceneManager.LoadScene("Menu");

ConcurrentQueue<char> typed = new ConcurrentQueue<char>();
new Thread(() =>
{
    // A terminal gives each key as it is pressed; a pipe gives its characters.
    for (int c; (c = Console.IsInputRedirected ? Console.In.Read() : Console.ReadKey(true).KeyChar) >= 0;)
        typed.Enqueue((char)c);
}) { IsBackground = true }.Start();

Stopwatch clock = Stopwatch.StartNew();
double last = 0;
string shown = null;
while (!Application.hasQuit)
{
    Thread.Sleep(16);
    // One key a frame, so that each one goes down in a frame of its own.
    KeyCode? key = typed.TryDequeue(out char typedKey) ? char.ToLower(typedKey) switch
    {
        'a' => KeyCode.A,
        'd' => KeyCode.D,
        ' ' => KeyCode.Space,
        '\x1b' => KeyCode.Escape,
        _ => null
    } : null;
    if (key != null)
        Input.Press(key.Value);

    double now = clock.Elapsed.TotalSeconds;
    PlayerLoop.Step((float)(now - last));
    last = now;

    string view = Scenes.View();
    if (view != shown)
    {
        Console.Write(Console.IsOutputRedirected ? view + "\n" : "\x1b[H\x1b[J" + view);
        shown = view;
    }
}

public static class Scenes
{
    public static readonly Color[] colours =
    {
        new Color(1f, 0f, 0f, 1f),
        new Color(0f, 1f, 0f, 1f),
        new Color(0f, 0f, 1f, 1f),
        new Color(1f, 1f, 0f, 1f)
    };

    public static Menu menu;
    public static TextMesh label;
    public static Game game;

    public static void Register()
    {
        SceneManager.scenes["Menu"] = BuildMenu;
        SceneManager.scenes["Game"] = BuildGame;
    }

    public static void BuildMenu()
    {
        menu = new GameObject().AddComponent<Menu>();
        menu.bestScore = new GameObject().AddComponent<TextMesh>();
        label = new GameObject().AddComponent<TextMesh>();
        label.text = "Space: play   Esc: quit";
        label.gameObject.AddComponent<ScaleUpDown>();
    }

    public static void BuildGame()
    {
        game = new GameObject().AddComponent<Game>();
        game.colours = colours;
        game.rows = new Game.Row[16];
        for (int r = 0; r < game.rows.Length; r++)
        {
            game.rows[r] = new Game.Row { fallingObject = Block(false), fadeBlock = Block(false) };
            game.rows[r].blockObjects = Enumerable.Range(0, 8).Select(b => Block(b == 0)).ToArray();
        }
        game.player = new Game.Player
        {
            playerObject = new GameObject(),
            explodeObject = new GameObject().AddComponent<ParticleSystem>()
        };
        // 0 move, 1 game over, 2 landing, 3 end animation
        game.audioSources = Enumerable.Range(0, 4).Select(i => new GameObject().AddComponent<AudioSource>()).ToArray();
        game.scoreText = new GameObject().AddComponent<TextMesh>();
        game.fallTime = 0.3f;
        game.nextFallTime = 0.4f;
        game.screenShake = new GameObject().AddComponent<ScreenShake>();
    }

    static GameObject Block(bool active)
    {
        GameObject block = new GameObject();
        block.AddComponent<MeshRenderer>();
        block.SetActive(active);
        return block;
    }

    // The menu's texts, or the score and the columns: blocks as letters for their colours (lower case
    // when translucent), the player (@) on top of its column, the explosion (*) and, in the top line,
    // the pending drop's preview or the falling block.
    public static string View()
    {
        StringBuilder view = new StringBuilder();
        if (SceneManager.activeScene == "Menu")
            return view.AppendLine("Best: " + menu.bestScore.text)
                .AppendLine($"{label.text}   (size {label.transform.localScale.x:0.00})").ToString();

        Vector3 camera = game.screenShake.transform.localPosition;
        view.AppendLine($"Score: {game.scoreText.text}   camera {camera.x:0.00} {camera.y:0.00}");
        for (int height = 9; height >= 0; height--)
        {
            for (int column = 0; column < game.rows.Length; column++)
                view.Append(Cell(game.rows[column], column, height)).Append(' ');
            view.AppendLine();
        }
        return view.ToString();
    }

    static char Cell(Game.Row row, int column, int height)
    {
        if (height == 9)
            return row.fallingObject.activeSelf ? Letter(row.fallingObject) : row.fadeBlock.activeSelf ? Letter(row.fadeBlock) : ' ';
        if (game.player.playerObject.activeSelf && At(game.player.playerObject, column, height))
            return '@';
        if (game.player.explodeObject.playCount > 0 && At(game.player.explodeObject.gameObject, column, height))
            return '*';
        if (height < row.blockObjects.Length)
            return row.blockObjects[height].activeSelf ? Letter(row.blockObjects[height]) : '.';
        return ' ';
    }

    static bool At(GameObject gameObject, int column, int height) =>
        MathF.Round(gameObject.transform.position.x) + 8 == column && MathF.Round(gameObject.transform.position.y) + 5 == height;

    static char Letter(GameObject block)
    {
        Color colour = block.GetComponentInChildren<MeshRenderer>().material.GetColor("_Color");
        int index = Array.FindIndex(colours, c => c.r == colour.r && c.g == colour.g && c.b == colour.b);
        char letter = index < 0 ? '#' : "RGBY"[index];
        return colour.a < 1f ? char.ToLower(letter) : letter;
    }
}
