/*
 * Scene tests for CutSceneWalkScripting. They check movement speed and exact end positions, wait
 * timing, the die and dlact commands, which act on an enemy and a dialogue, adding and clearing
 * commands at run time, and how bad or odd values are parsed and logged.
 */
using UnityEngine;
using Xunit;

public class WalkerTests : SceneTests
{
    [Fact]
    public void RightWalksTwoUnitsInASecondThenWaitHoldsItASecond()
    {
        CutSceneWalkScripting walker = Walker("right(2)", "wait(1)", "up(1)");
        SpriteRenderer sprite = walker.GetComponent<SpriteRenderer>();
        Run(0.5f);
        // At 0.5 s of a two-unit move the walker should be about halfway, so it walks 2 units per
        // second.
        Assert.InRange(walker.transform.position.x, 0.8f, 1.2f);
        Assert.Equal("right", sprite.sprite.name);

        Run(0.6f);
        // After 1.1 s the move has finished and the position is exactly x = 2, not an overshoot.
        Assert.Equal(new Vector3(2, 0), walker.transform.position);
        Run(0.9f);
        Assert.Equal("right", sprite.sprite.name);
        Run(0.3f);
        // The facing changes only once the one-second wait has ended, between 2.0 s and 2.3 s.
        Assert.Equal("up", sprite.sprite.name);
    }

    [Fact]
    public void DieKillsTheEnemyAndDlactOpensTheDialogue()
    {
        Controller player = Player();
        var (dialogue, panel, text) = Npc(20, "Hi");
        RangedEnemyAI enemy = Enemy(new Vector3(40, 0));
        CutSceneWalkScripting walker = Walker("die", "dlact", "up(1)");
        Engine.Set(walker, "ai_Enemy", enemy);
        Engine.Set(walker, "dlScript", dialogue);

        Run(0.04f);
        Assert.Equal(0, enemy.HP);
        Assert.True(panel.activeSelf);
        // Within two steps, die has set the enemy to 0 HP and dlact has opened the dialogue with
        // only its first letter shown. The walker has also moved on to up.
        Assert.Equal("H", text.text);
        Assert.False(player.enabled);
        Assert.Equal("up", walker.GetComponent<SpriteRenderer>().sprite.name);
        Run(2.1f);
        Assert.DoesNotContain(enemy.gameObject, Engine.Scene);
    }

    [Fact]
    public void AddCommandStartsAnIdleWalkerAndClearCommandsStopsTheSequence()
    {
        CutSceneWalkScripting walker = Walker();
        Run(0.1f);
        walker.AddCommand("right(1)");
        Run(0.2f);
        Assert.True(walker.transform.position.x > 0);

        walker.AddCommand("up(1)");
        // Clearing right after adding drops the pending up(1), so the walker stays exactly where
        // right(1) left it.
        walker.ClearCommands();
        Run(1f);
        Assert.Equal(new Vector3(1, 0), walker.transform.position);
    }

    [Fact]
    public void ValuesJoinTheirDigitsAndBadCommandsAreReported()
    {
        Walker("jump(3)", "wait(1 2)");
        CutSceneWalkScripting half = Walker("right(1.5)");
        Walker("wait(99999999999)");
        Run(0.02f);

        string output = log.ToString();
        Assert.Contains("Warning: Неизвестная команда: jump", output);
        // The value from "wait(1 2)" is logged as 12, showing that all its digits are joined.
        Assert.Contains("Ожидание 12 секунд", output);
        Assert.Contains("Error: Ошибка парсинга значения из команды: wait(99999999999)", output);
        // The overflowing value is logged as an error and also produces a zero-second wait.
        Assert.Contains("Ожидание 0 секунд", output);
        Run(1f);
        // A decimal value is kept, so right(1.5) ends exactly at x = 1.5.
        Assert.Equal(new Vector3(1.5f, 0), half.transform.position);
    }
}
