/*
 * Checks the scene scripts by driving the stub engine: each test builds objects through base-class
 * helpers, holds or presses keys, runs time forward and asserts on the player's position and
 * enabled flag, the dialogue panel and its text, or the console log that Debug and Gizmos write
 * to. The dialogue tests expect an E press during typing to finish the current line and the next
 * press to move on, and they count presses on that basis.
 */
using UnityEngine;
using Xunit;

public class DialogueTests : SceneTests
{
    [Fact]
    public void ArrowKeysMoveThePlayerUnlessItsControllerIsOff()
    {
        Controller player = Player();
        Engine.Hold(KeyCode.RightArrow, KeyCode.UpArrow);
        Run(1f);
        // Precision 3 compares after rounding to three decimals, so float drift over the frames is
        // tolerated; 5 is Controller's speed of 5 times one second.
        Assert.Equal(5, player.transform.position.x, 3);
        Assert.Equal(5, player.transform.position.y, 3);

        // A disabled behaviour gets no Update from Engine.Step, so x must stay at 5.
        player.enabled = false;
        Run(1f);
        Assert.Equal(5, player.transform.position.x, 3);
    }

    [Fact]
    public void ETypesEachLineAndPastTheLastGivesControlBack()
    {
        Controller player = Player(4, 0);
        var (_, panel, text) = Npc(4, "Hello{fast} there", "Bye");
        // Running one frame first lets Start and the trigger enter run before E goes down.
        Run(0.02f);

        Press(KeyCode.E);
        Assert.Equal("H", text.text);
        Assert.True(panel.activeSelf);
        Assert.False(player.enabled);
        Run(0.1f);
        Assert.Equal("He", text.text);

        // E during typing is expected to finish the line at once, with the {fast} tag left out of
        // the text; the next E starts "Bye".
        Press(KeyCode.E);
        Assert.Equal("Hello there", text.text);
        Press(KeyCode.E);
        Assert.Equal("B", text.text);
        Press(KeyCode.E);
        // The first press completes "Bye"; the second goes past the last line and must hand
        // control back.
        Press(KeyCode.E);
        Assert.True(player.enabled);
        Assert.False(panel.activeSelf);
    }

    [Fact]
    public void OnlyAPlayerInsideTheZoneReachesTheDialogue()
    {
        Player();
        var (_, panel, _) = Npc(4, "Hi");
        Engine.Hold(KeyCode.RightArrow);
        // 0.6 s at speed 5 is 3 units, so right and then left returns the player to where it
        // began, outside the zone.
        Run(0.6f);
        Engine.Hold(KeyCode.LeftArrow);
        Run(0.6f);
        Press(KeyCode.E);
        Assert.False(panel.activeSelf);

        Engine.Hold(KeyCode.RightArrow);
        Run(0.6f);
        Press(KeyCode.E);
        Assert.True(panel.activeSelf);
    }

    [Fact]
    public void TheZoneFindsItsDialogueOnAParentOrAChildAndWarnsWithoutOne()
    {
        Player();
        GameObject speaker = new GameObject("Speaker");
        DialogueScript onParent = Dialogue(speaker).dialogue;
        // This zone finds its dialogue on its parent and the next zone on a child; the stub's
        // GetComponentInParent and GetComponentInChildren follow transform.parent links for this.
        Zone(new GameObject("Zone")).transform.parent = speaker.transform;
        GameObject zone = Zone(new GameObject("Zone"));
        GameObject child = new GameObject("Speaker");
        child.transform.parent = zone.transform;
        DialogueScript onChild = Dialogue(child).dialogue;
        // A zone with no dialogue on itself, a parent or a child must log the warning checked
        // below.
        Zone(new GameObject("Lone zone"));

        Run(0.02f);
        Assert.True(onParent.canStart);
        Assert.True(onChild.canStart);
        Assert.Contains("Warning: DialogueScript не найден!", log.ToString());
    }

    [Fact]
    public void EndHidesThePanelAndMovesOnToTheNextLine()
    {
        Controller player = Player(4, 0);
        var (dialogue, panel, text) = Npc(4, "Stop{end}, unseen", "Next{end}", "Last");
        Run(0.02f);
        Press(KeyCode.E);
        Run(0.5f);
        Assert.Equal("Stop", text.text);
        Assert.False(panel.activeSelf);
        Assert.False(dialogue.canStart);
        Assert.True(player.enabled);

        // canStart is set by hand so that E can open the dialogue again, which is expected to go
        // on with the next line.
        dialogue.canStart = true;
        Press(KeyCode.E);
        Assert.Equal("N", text.text);
        Run(0.5f);
        dialogue.canStart = true;
        Press(KeyCode.E);
        Assert.Equal("L", text.text);
    }

    /// <summary>
    /// With {fullSkip} the rest of the line is expected to appear at once and stay after a later E.
    /// With {noLast} the line stops before the final "." and a later E types it again from "L".
    /// </summary>
    [Theory]
    [InlineData("Short{fullSkip}.", "Short.", "Short.")]
    [InlineData("Later{noLast}.", "Later", "L")]
    public void FullSkipAndNoLastEndTheLastLineAndGiveControlBack(string line, string shown, string shownOnE)
    {
        Controller player = Player(4, 0);
        var (_, panel, text) = Npc(4, line);
        Run(0.02f);
        Press(KeyCode.E);
        Run(0.5f);
        Assert.Equal(shown, text.text);
        Assert.False(panel.activeSelf);
        Assert.True(player.enabled);
        Press(KeyCode.E);
        Assert.Equal(shownOnE, text.text);
    }

    [Fact]
    public void TimerKeepsThePanelHiddenBeforeTyping()
    {
        Player(4, 0);
        var (_, panel, text) = Npc(4, "{timer(1)}Boo 2", "Next");
        Run(0.02f);
        Press(KeyCode.E);
        Run(0.5f);
        // The asserts place the panel's appearance between 0.9 s and 1.1 s after this press.
        Press(KeyCode.E);
        Run(0.9f);
        Assert.False(panel.activeSelf);
        Run(0.2f);
        Assert.True(panel.activeSelf);
        Assert.StartsWith("B", text.text);
        Run(1f);
        Assert.Equal("Boo 2", text.text);
    }

    private const string Letters = "abcdefghijklmnopqrstuvwxyz";

    [Fact]
    public void FastAndSkipTypeFasterAndDelaySlowerThanTheDefault()
    {
        Player(4, 0);
        var (_, _, text) = Npc(4, Letters, "{fast}" + Letters, "{skip}" + Letters, "{delay}" + Letters);
        Run(0.02f);
        int[] typed = new int[4];
        for (int i = 0; i < typed.Length; i++)
        {
            Press(KeyCode.E);
            Run(0.2f);
            typed[i] = text.text.Length;
            // The second press finishes the line, so the next loop's press moves to the next one.
            Press(KeyCode.E);
        }
        Assert.True(typed[1] > typed[0]);
        Assert.True(typed[2] > typed[0]);
        Assert.True(typed[3] < typed[0]);
    }

    [Fact]
    public void GizmosShowTheZoneGreenWhileThePlayerIsInsideAndTheEnemyRanges()
    {
        Controller player = Player();
        Npc(4);
        Enemy(new Vector3(12, 0), new Vector3(12, 0), new Vector3(12, 3));
        Engine.DrawGizmos();
        player.transform.position = new Vector3(4, 0);
        // Gizmos are drawn once with the player outside the zone and once after a frame with it on
        // the zone, so both the yellow and the green cube lines must appear.
        Run(0.02f);
        Engine.DrawGizmos();

        string output = log.ToString();
        Assert.Contains("Gizmo cube at (4.00, 0.00, 0.00) size (3.00, 3.00, 0.00) RGBA(1.000, 1.000, 0.000, 0.300)", output);
        Assert.Contains("Gizmo cube at (4.00, 0.00, 0.00) size (3.00, 3.00, 0.00) RGBA(0.000, 1.000, 0.000, 0.300)", output);
        Assert.Contains("Gizmo wire sphere at (12.00, 0.00, 0.00) radius 7 RGBA(0.000, 1.000, 0.000, 0.100)", output);
        Assert.Contains("Gizmo line from (12.00, 0.00, 0.00) to (12.00, 3.00, 0.00)", output);
    }
}
