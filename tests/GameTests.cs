/*
 * Plays the story through Game's typed commands and checks single values pulled out of the
 * returned screen text by line prefix. Helper chains reach later points of the story, with
 * SecondChoice feeding Hatching and Hatching feeding FeedIntro, each starting from a fresh Game.
 * Timing checks rest on Game's 0.02 s frame and on every command running at least one frame of its
 * own, and the frame counts below are derived from both.
 */
using System.Linq;
using Xunit;

// The engine stand-in is one static world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each job of shared/DESIGN.md played through the example's scene, as typed commands.</summary>
public class GameTests
{
    /// <summary>
    /// A button's colours while the pointer is not over it, as Game.Format prints them.
    /// </summary>
    private const string Normal = "image (0.2, 0.2, 0.8, 1), label (1, 1, 1, 1)";

    /// <summary>
    /// Only the last command's screen is returned; earlier ones are discarded.
    /// </summary>
    private static string Play(Game game, params string[] commands)
    {
        string screen = "";
        foreach (string command in commands) screen = game.Run(command);
        return screen;
    }

    /// <summary>Space twice a line: the first shows the typing line whole, the second goes on.</summary>
    private static string Page(Game game, int lines) => Play(game, Enumerable.Repeat("space", 2 * lines).ToArray());

    /// <summary>
    /// Returns the rest of the first line starting with the prefix, or null when no line does,
    /// which is how a hidden portrait is asserted.
    /// </summary>
    private static string Line(string screen, string start) =>
        screen.Split('\n').FirstOrDefault(line => line.StartsWith(start))?.Substring(start.Length);

    /// <summary>
    /// Takes the alone branch, which has one line before the second choice, and leaves xRayButton
    /// and wipeButton on screen.
    /// </summary>
    private static Game SecondChoice()
    {
        Game game = new Game();
        Play(game, "click choice1Button", "space", "space");
        return game;
    }

    /// <summary>
    /// Four lines after the x-ray end on background55, just before hatching switches to
    /// background6.
    /// </summary>
    private static Game Hatching()
    {
        Game game = SecondChoice();
        Play(game, "click xRayButton");
        Page(game, 4);
        return game;
    }

    /// <summary>
    /// Leaves the game in the feed intro; four more pages start the round, as the feeding tests do.
    /// </summary>
    private static Game FeedIntro()
    {
        Game game = Hatching();
        Play(game, "wait 0.1");
        Page(game, 10);
        Play(game, "click foodButton1");
        Page(game, 3);
        Play(game, "click feedDinoButton");
        return game;
    }

    /// <summary>The dino walks under the left column and catches three before the right one lands.</summary>
    private static string CatchRound(Game game) => Play(game, "hold a", "wait 0.6", "release a", "wait 5");

    [Fact]
    public void Opening_ShowsTheEggAndOnlyTheFirstChoice()
    {
        // Five frames in, the opening line is already whole and the first choice is offered.
        string screen = new Game().Run("wait 0.1");

        Assert.Equal("background1", Line(screen, "background: "));
        Assert.Equal("Яйцо мерцает странным светом. Что делать?", Line(screen, "text: "));
        // Button lines are compared in screen order, so no other button may be active.
        string[] buttons = screen.Split('\n').Where(line => line.StartsWith("button ")).Select(line => line.Split(':')[0]).ToArray();
        Assert.Equal(new[] { "button menuButton", "button choice1Button", "button choice2Button" }, buttons);
    }

    [Fact]
    public void Dialogue_TypesLetterByLetter_SpaceCompletesThenPages_AndWaitsAtAChoice()
    {
        Game game = new Game();

        // One letter per frame: the click's frame shows one character, and nine more frames make
        // the ten characters asserted next.
        Assert.Equal("В", Line(game.Run("click choice2Button"), "text: "));
        Assert.Equal("Влад: 'Оно", Line(game.Run("wait 0.18"), "text: "));
        // The first space completes the typing line; the second moves on, and the next line's
        // first letter appears in that same frame.
        Assert.Equal("Влад: 'Оно излучает свет. С чем это связано?'", Line(game.Run("space"), "text: "));
        Assert.Equal("К", Line(game.Run("space"), "text: "));

        game = SecondChoice();
        string screen = game.Run("space");
        Assert.Equal("Как исследовать яйцо?", Line(screen, "text: "));
        Assert.Contains("button xRayButton", screen);
    }

    [Fact]
    public void Portrait_FollowsTheSpeaker()
    {
        Game game = new Game();
        Play(game, "click choice2Button");
        // Each line shows its speaker's portrait; a line without one leaves no portrait line, so
        // Line returns null.
        Assert.Equal("vladPortrait", Line(game.Run("space"), "portrait: "));
        Assert.Equal("kirillPortrait", Line(Page(game, 1), "portrait: "));
        Assert.Null(Line(Page(game, 1), "portrait: "));

        game = Hatching();
        Assert.Equal("dinoPortrait", Line(Page(game, 3), "portrait: "));
    }

    [Theory]
    [InlineData("choice1Button", "background2", 1)]
    [InlineData("choice2Button", "background3", 7)]
    public void FirstChoice_AloneOrWithTheTeam_LeadsToTheSecondChoice(string button, string background, int lines)
    {
        Game game = new Game();
        // The background changes on the click's own frame; the team branch then has seven lines
        // before the same second choice, the alone branch one.
        Assert.Equal(background, Line(game.Run("click " + button), "background: "));

        string screen = Page(game, lines);
        Assert.Equal("Как исследовать яйцо?", Line(screen, "text: "));
        Assert.Contains("button xRayButton", screen);
        Assert.Contains("button wipeButton", screen);
        Assert.DoesNotContain("button choice1Button", screen);
    }

    [Fact]
    public void XRay_DialogueThenHatching()
    {
        Game game = SecondChoice();
        Assert.Equal("background4", Line(game.Run("click xRayButton"), "background: "));

        string screen = Page(game, 4);
        Assert.Equal("background55", Line(screen, "background: "));
        Assert.Equal("Я", Line(screen, "text: "));
    }

    [Fact]
    public void Cleaning_FiveSecondsOfDragging_ClearTheDirt_ThenHatching()
    {
        Game game = SecondChoice();
        string screen = game.Run("click wipeButton");
        Assert.Equal("background5", Line(screen, "background: "));
        Assert.Contains("sprite Cloth", screen);
        Assert.Contains("sprite Dirt1 at (-0.50, 0.30), alpha 1.0", screen);

        // The press frame plus 260 frames of wait 5.2 is past five seconds of dragging at world x
        // about 4.07.
        screen = Play(game, "mouse 1400 540", "wait 5.2");
        Assert.DoesNotContain("sprite Dirt", screen);
        Assert.DoesNotContain("sprite Cloth", screen);
        Assert.StartsWith("Отлично!", Line(screen, "text: "));

        Assert.Equal("background55", Line(Page(game, 5), "background: "));
    }

    [Fact]
    public void Cleaning_DirtFadesEachSecond_AndLettingGoOrStayingStillSetsItBack()
    {
        Game game = SecondChoice();
        Play(game, "click wipeButton");

        // Alpha falls by 0.2 for each whole second of dragging: 1, then 0.8, then 0.6.
        Assert.Contains("sprite Dirt2 at (0.40, -0.20), alpha 0.8", Play(game, "mouse 1400 540", "wait 1"));
        Assert.Contains("alpha 0.6", game.Run("wait 1"));

        // Back within 0.1 of the start: no second counts.
        Assert.Contains("alpha 0.6", Play(game, "mouse 960 540", "wait 2"));

        // Let go and drag again at once: five whole seconds are needed again.
        string screen = Play(game, "mouse 1400 540", "wait 2", "mouse up", "mouse 1400 540", "wait 4.9");
        // The new press frame plus 245 waited frames stays under the 250 frames of five seconds;
        // ten more frames complete it.
        Assert.Contains("sprite Dirt1", screen);
        Assert.Equal("Влад берёт тряпку и начинает протирать яйцо...", Line(screen, "text: "));
        Assert.DoesNotContain("sprite Dirt1", game.Run("wait 0.2"));
    }

    [Fact]
    public void Hatching_ShowsBackground55ThenBackground6_ThenTheFoodChoice()
    {
        Game game = Hatching();
        // wait 0.1 is five frames, enough for background55 to give way to background6.
        Assert.Equal("background6", Line(game.Run("wait 0.1"), "background: "));

        string screen = Page(game, 10);
        Assert.Equal("Что взять динозаврику?", Line(screen, "text: "));
        Assert.Contains("button foodButton1", screen);
        Assert.Contains("button foodButton2", screen);
    }

    [Theory]
    [InlineData("foodButton1", "Владу удалось отыскать несколько консерв со шпротами.")]
    [InlineData("foodButton2", "Влад вынул коробку шоколадных батончиков.")]
    public void FoodChoice_TellsOfTheFood_ThenOffersTheFeedButton(string button, string firstLine)
    {
        Game game = Hatching();
        Play(game, "wait 0.1");
        Page(game, 10);
        // Either food leads to background7 and its own first line; five more spaces reach the feed
        // prompt.
        Assert.Equal("background7", Line(game.Run("click " + button), "background: "));
        Assert.Equal(firstLine, Line(game.Run("space"), "text: "));

        string screen = Play(game, "space", "space", "space", "space", "space");
        Assert.Equal("Покормить динозаврика?", Line(screen, "text: "));
        Assert.Contains("button feedDinoButton", screen);
    }

    [Fact]
    public void Feeding_TheFirstRoundCaughtLeadsToKirillsStory()
    {
        Game game = FeedIntro();
        // The round starts with the panel hidden, the dino at its constructor position and the
        // food shown.
        string screen = Page(game, 4);
        Assert.Equal("hidden", Line(screen, "dialogue panel: "));
        Assert.Contains("sprite Dino at (0.00, -3.00)", screen);
        Assert.Contains("sprite Food1", screen);

        // EndGame hides the dino and food, and the first finished round moves on to background11.
        screen = CatchRound(game);
        Assert.DoesNotContain("sprite Dino", screen);
        Assert.DoesNotContain("sprite Food", screen);
        Assert.Equal("background11", Line(screen, "background: "));
        Assert.StartsWith("Двери лаборатории", Line(screen, "text: "));
    }

    [Fact]
    public void Feeding_FoodThatFallsPastTheDinoIsNotCounted()
    {
        Game game = FeedIntro();
        Page(game, 4);

        // Each food item falls past once, then the dino catches one under the left column.
        string screen = Play(game, "wait 4.5", "hold a", "wait 0.6", "release a");
        // During the 4.5 s wait the dino stands at x 0, three units from each column, so every
        // food falls past y -5 and restarts uncaught.
        Assert.Contains("sprite Food1 at (-3.00, 3.70)", screen);
        // A is down for the hold frame and the 30 frames of wait 0.6, then up before the release
        // frame runs: 31 × 5 × 0.02 = 3.1 to the left.
        Assert.Contains("sprite Dino at (-3.10, -3.00)", screen);
        Assert.Equal("hidden", Line(screen, "dialogue panel: "));

        // The round is still running here; three more seconds under the left column finish it.
        Assert.Equal("background11", Line(game.Run("wait 3"), "background: "));
    }

    [Fact]
    public void KirillStory_ChangesBackgroundsAtLines6And10And18_ThenOffersTheChoice()
    {
        Game game = FeedIntro();
        Page(game, 4);
        Assert.Equal("background11", Line(CatchRound(game), "background: "));

        for (int line = 1; line < 23; line++)
        {
            string expected = line < 6 ? "background11" : line < 10 ? "background12" : line < 18 ? "background13" : "background14";
            Assert.Equal(expected, Line(Page(game, 1), "background: "));
        }

        // The 23rd page reaches the choice prompt.
        string screen = Page(game, 1);
        Assert.Equal("Что делать?", Line(screen, "text: "));
        Assert.Contains("button helpKirillButton", screen);
        Assert.Contains("button revengeButton", screen);
    }

    [Theory]
    [InlineData("helpKirillButton", "background15", 1)]
    [InlineData("revengeButton", "background16", 3)]
    public void Ending_PagesWithSpace_ThenTheFeedButton_AndTheNextRoundBringsBackThePanel(string button, string background, int lines)
    {
        Game game = FeedIntro();
        Page(game, 4);
        CatchRound(game);
        Page(game, 23);
        Assert.Equal(background, Line(game.Run("click " + button), "background: "));

        string screen = Page(game, lines);
        // The feed button is not offered right after the ending's lines; it appears within two
        // more seconds.
        Assert.DoesNotContain("button feedDinoButton", screen);
        Assert.Contains("Покормить динозаврика?", game.Run("wait 2"));

        // FirstExitCompleted was set by the first round, so this round's EndGame only shows the
        // panel again, at the prompt line over the ending's background. No key is held, since
        // DinoFeedingGame.StartGame resets only the food, not the dino.
        Play(game, "click feedDinoButton");
        Page(game, 4);
        screen = game.Run("wait 5");
        Assert.Equal("shown", Line(screen, "dialogue panel: "));
        Assert.Equal("Нажмите ПРОБЕЛ чтобы начать...", Line(screen, "text: "));
        Assert.Equal(background, Line(screen, "background: "));
    }

    [Fact]
    public void Menu_LoadsTheMainMenuScene()
    {
        Game game = new Game();
        // The scene's name replaces the whole screen, and Ended turns true.
        Assert.Equal("scene loaded: MainMenu", game.Run("click menuButton"));
        Assert.True(game.Ended);
    }

    [Fact]
    public void Hover_RecoloursTheButtonWhileThePointerIsOverIt()
    {
        Game game = new Game();
        Assert.Equal(Normal, Line(game.Run("wait 0.1"), "button choice1Button: "));
        // Hovering turns the image to (0.4, 0.4, 1) and the label to yellow; leaving restores
        // both.
        Assert.Equal("image (0.4, 0.4, 1, 1), label (1, 0.92, 0.02, 1)", Line(game.Run("hover choice1Button"), "button choice1Button: "));
        Assert.Equal(Normal, Line(game.Run("leave choice1Button"), "button choice1Button: "));
    }
}
