/*
 * Drives the Menu and Game scenes frame by frame through a fixed-step loop, feeding key presses
 * and then reading component state, audio play counts and the stored best score. The constructor
 * resets scene registration, saved prefs and the random seed, so every test starts from the same
 * state and the same sequence of drops. Load, Press and Frames are the only ways time moves
 * forward. QuietRound schedules the first drop far in the future, so movement, scoring and
 * round-ending can be checked without blocks landing.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The stand-in's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ScriptsTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every Fact. Clearing prefs
    /// makes the best score start at 0, and seed 1 makes the chosen drop column and the block
    /// colours repeat from run to run.
    /// </summary>
    public ScriptsTests()
    {
        Scenes.Register();
        PlayerPrefs.DeleteAll();
        UnityEngine.Random.InitState(1);
    }

    /// <summary>
    /// Each step advances the loop by deltaTime, which is 0.02 s by default, so 50 frames equal one
    /// second of game time.
    /// </summary>
    static void Frames(int count, float deltaTime = 0.02f)
    {
        for (int i = 0; i < count; i++)
            PlayerLoop.Step(deltaTime);
    }

    /// <summary>
    /// The loop is stepped once after loading, so the scene's scripts have run before the caller
    /// reads their state.
    /// </summary>
    static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        Frames(1);
    }

    /// <summary>
    /// A single frame follows the press, so the key is seen by the scripts' update in that frame.
    /// </summary>
    static void Press(KeyCode key)
    {
        Input.Press(key);
        Frames(1);
    }

    // A started round with no drops.
    static Game QuietRound()
    {
        Load("Game");
        // This is set after the load frame has started the round. At 0.02 s a frame, 1000 s is
        // 50,000 frames, far more than any test here steps.
        Scenes.game.nextFallTime = 1000f;
        Frames(1);
        return Scenes.game;
    }

    /// <summary>
    /// Reads the "_Color" material property of the first MeshRenderer under the block, so colours
    /// and alpha can be compared.
    /// </summary>
    static Color Colour(GameObject block) => block.GetComponentInChildren<MeshRenderer>().material.GetColor("_Color");

    [Fact]
    public void MenuShowsTheBestScore()
    {
        Load("Menu");
        Frames(1);
        Assert.Equal("0", Scenes.menu.bestScore.text);

        PlayerPrefs.SetInt("ScoreBest", 12345);
        Load("Menu");
        Frames(1);
        // "N0" adds the current culture's group separators, so 12345 becomes, for example,
        // "12,345".
        Assert.Equal(12345.ToString("N0"), Scenes.menu.bestScore.text);
    }

    [Fact]
    public void SpaceOnTheMenuStartsARound()
    {
        Load("Menu");
        Press(KeyCode.Space);
        Assert.Equal("Game", SceneManager.activeScene);
    }

    [Fact]
    public void EscapeOnTheMenuQuits()
    {
        Application.hasQuit = false;
        Load("Menu");
        Press(KeyCode.Escape);
        Assert.True(Application.hasQuit);
    }

    [Fact]
    public void ARoundDropsBlocks()
    {
        Load("Game");
        Frames(1);
        Game game = Scenes.game;
        // Every column begins the round holding exactly one active block.
        Assert.All(game.rows, row => Assert.True(row.currentLength == 1 && row.blockObjects[0].activeSelf && !row.blockObjects[1].activeSelf));
        Assert.All(game.rows, row => Assert.Contains(Colour(row.blockObjects[0]), game.colours));
        Assert.InRange(game.player.currentRow, 0, game.rows.Length - 1);

        // The one active fadeBlock marks the column that the next drop will land in, shown as a
        // preview at alpha 0.4.
        Game.Row target = Array.Find(game.rows, row => row.fadeBlock.activeSelf);
        Assert.Equal(0.4f, Colour(target.fadeBlock).a);
        Color older = Colour(target.blockObjects[0]);
        Color dropped = Colour(target.fallingObject);
        // After 25 frames (0.5 s), the drop is still in the air and the column still holds one
        // block.
        Frames(25);
        Assert.True(target.fallingObject.activeSelf);
        Assert.Equal(1, target.currentLength);

        Frames(20);
        Assert.Equal(2, target.currentLength);
        Assert.True(target.blockObjects[1].activeSelf);
        // By 45 frames, the drop has landed at index 0 and the older block has moved up to index
        // 1.
        Assert.Equal(new[] { dropped, older }, new[] { Colour(target.blockObjects[0]), Colour(target.blockObjects[1]) });
        Assert.Equal(1, game.audioSources[2].playCount);
        Assert.NotEqual(Vector3.zero, game.screenShake.transform.localPosition);
        Assert.Single(game.rows, row => row.fadeBlock.activeSelf);
    }

    [Fact]
    public void AFullColumnTakesNoMoreAndTheNextDropIsQueued()
    {
        Load("Game");
        Frames(1);
        Game game = Scenes.game;
        int target = Array.FindIndex(game.rows, row => row.fadeBlock.activeSelf);
        game.rows[target].currentLength = game.rows[target].blockObjects.Length;
        // Moving the player 8 columns away keeps the full column from sitting under the player,
        // which would end the round.
        game.player.currentRow = (target + 8) % game.rows.Length;
        Frames(45);
        Assert.Equal(game.rows[target].blockObjects.Length, game.rows[target].currentLength);
        Assert.Equal(0, game.audioSources[2].playCount);
        Assert.Single(game.rows, row => row.fadeBlock.activeSelf);
    }

    [Fact]
    public void DStepsThePlayerToTheNextColumn()
    {
        Game game = QuietRound();
        game.player.currentRow = 5;
        Press(KeyCode.D);
        Assert.Equal(6, game.player.currentRow);
        Assert.Equal(-2f, game.player.playerObject.transform.position.x);
        Assert.Equal(1, game.audioSources[0].playCount);
    }

    [Fact]
    public void ThePlayerStepsOnlyOntoAColumnAtMostOneTallerAndNotPastAnEdge()
    {
        Game game = QuietRound();
        game.player.currentRow = 1;
        // Both neighbouring columns are two blocks taller than the player's single-block column,
        // so neither step is allowed. Cutting one neighbour to 2 makes the difference one, and the
        // step succeeds.
        game.rows[0].currentLength = 3;
        game.rows[2].currentLength = 3;
        Press(KeyCode.A);
        Assert.Equal(1, game.player.currentRow);
        Press(KeyCode.D);
        Assert.Equal(1, game.player.currentRow);

        game.rows[2].currentLength = 2;
        Press(KeyCode.D);
        Assert.Equal(2, game.player.currentRow);
        Press(KeyCode.A);
        Assert.Equal(1, game.player.currentRow);

        game.player.currentRow = 0;
        Press(KeyCode.A);
        Assert.Equal(0, game.player.currentRow);
        game.player.currentRow = 15;
        Press(KeyCode.D);
        Assert.Equal(15, game.player.currentRow);
    }

    [Fact]
    public void TheScoreCountsUpOnceAFrame()
    {
        Game game = QuietRound();
        Frames(2);
        Assert.Equal("3", game.scoreText.text);
    }

    [Fact]
    public void AFullColumnUnderThePlayerEndsTheRound()
    {
        Game game = QuietRound();
        foreach (Game.Row row in game.rows)
            Array.ForEach(row.blockObjects, block => block.SetActive(true));
        // A full column of 8 under the player ends the round on the next frame.
        game.rows[game.player.currentRow].currentLength = 8;
        Frames(1);
        int score = int.Parse(game.scoreText.text);
        Assert.Equal(1, game.audioSources[1].playCount);
        Assert.Equal(1, game.player.explodeObject.playCount);
        Assert.Equal(game.player.playerObject.transform.position.y - 1f, game.player.explodeObject.transform.position.y);
        Assert.False(game.player.playerObject.activeSelf);

        // Columns are cleared one at a time. Eight frames later, column 0 is cleared and its
        // clearing sound has played, while column 1 is still standing.
        Frames(8);
        Assert.Equal(1, game.audioSources[3].playCount);
        Assert.False(game.rows[0].blockObjects[1].activeSelf);
        Assert.True(game.rows[1].blockObjects[1].activeSelf);

        Frames(140);
        // Each of the 16 columns plays the clearing sound once, and then the game loads the Menu
        // scene.
        Assert.Equal(16, game.audioSources[3].playCount);
        Assert.All(game.rows, row => Assert.DoesNotContain(row.blockObjects, block => block.activeSelf));
        Assert.Equal("Menu", SceneManager.activeScene);
        Frames(1);
        // The finished round's score becomes the best, because it is higher than the cleared
        // starting best of 0.
        Assert.Equal(score.ToString("N0"), Scenes.menu.bestScore.text);
    }

    [Fact]
    public void OnlyAHigherScoreReplacesTheBest()
    {
        // A stored best this high cannot be beaten by a round that ends on its first frames, so
        // the stored value stays unchanged.
        PlayerPrefs.SetInt("ScoreBest", 1000000);
        Game game = QuietRound();
        game.rows[game.player.currentRow].currentLength = 8;
        Frames(1);
        Assert.Equal(1000000, PlayerPrefs.GetInt("ScoreBest"));
    }

    [Fact]
    public void TheMenuLabelPulsesBetweenItsSizeAndScaleSizeTimesIt()
    {
        Load("Menu");
        float smallest = float.MaxValue, largest = 0f;
        // 140 frames of 0.1 s cover 14 seconds, long enough to catch both the smallest and the
        // largest scale of the pulse.
        for (int i = 0; i < 140; i++)
        {
            Frames(1, 0.1f);
            smallest = Math.Min(smallest, Scenes.label.transform.localScale.x);
            largest = Math.Max(largest, Scenes.label.transform.localScale.x);
        }
        Assert.Equal(1f, smallest, 0.005f);
        Assert.Equal(1.1f, largest, 0.005f);
    }

    [Fact]
    public void ScreenShakePushesTheCameraOffAndItEasesBack()
    {
        ScreenShake shake = QuietRound().screenShake;
        Frames(30);
        shake.ShakeScreen(new Vector3(1f, 0f, 0f));
        Frames(1);
        Assert.True(shake.transform.localPosition.x > 0.1f);
        // 100 frames (2 s) are enough for the offset to ease back to within 0.001 of rest.
        Frames(100);
        Assert.Equal(0f, shake.transform.localPosition.x, 0.001f);

        // Seed 146 draws 0 first: the lowest roll pushes the camera down.
        UnityEngine.Random.InitState(146);
        shake.ShakeScreenRandom(1f);
        Frames(1);
        Assert.True(shake.transform.localPosition.y < -0.1f);
        // A purely vertical push leaves the x offset at rest.
        Assert.Equal(0f, shake.transform.localPosition.x, 0.001f);
    }
}
