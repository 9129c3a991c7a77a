// Builds scenes from the scripts of src/ through the Unity stand-in, as the example does, and
// keeps what they log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base class for the scene tests. It resets Engine and captures Console output per test, offers
/// time and key helpers, and builds players, NPC dialogue zones, shots, enemies and cutscene
/// walkers. Private fields are wired through Engine.Set, so the string field names must match the
/// scripts' own spelling exactly.
/// </summary>
public abstract class SceneTests
{
    /// <summary>
    /// Collects everything the scripts write to Console during one test, so tests can assert on log
    /// lines.
    /// </summary>
    protected readonly StringWriter log = new StringWriter();

    protected SceneTests()
    {
        // Every test clears the shared static Engine and redirects the global Console. For that
        // reason the assembly attribute above makes tests run one at a time.
        Engine.Clear();
        Console.SetOut(log);
    }

    protected static void Run(float seconds)
    {
        // The step count is seconds / 0.02 rounded, so Run(0.5f) takes 25 steps and Run(0.14f)
        // takes 7. A duration under 0.01 s takes no step.
        for (int i = 0; i < Math.Round(seconds / 0.02f); i++)
        {
            Engine.Step(0.02f);
        }
    }

    protected static void Press(KeyCode key)
    {
        // Calling Hold with no keys afterwards keeps the key down for exactly one 0.02 s step.
        Engine.Hold(key);
        Run(0.02f);
        Engine.Hold();
    }

    protected static Controller Player(float x = 0, float y = 0)
    {
        GameObject player = new GameObject("Player") { tag = "Player" };
        player.transform.position = new Vector3(x, y);
        player.AddComponent<BoxCollider2D>();
        return player.AddComponent<Controller>();
    }

    protected static GameObject Zone(GameObject on)
    {
        BoxCollider2D zone = on.AddComponent<BoxCollider2D>();
        // A 3 by 3 trigger box centred on the object, paired with ColliderTrigger.
        zone.size = new Vector2(3, 3);
        zone.isTrigger = true;
        on.AddComponent<ColliderTrigger>();
        return on;
    }

    protected static (DialogueScript dialogue, GameObject panel, TextMeshProUGUI text) Dialogue(GameObject on, params string[] lines)
    {
        DialogueScript dialogue = on.AddComponent<DialogueScript>();
        GameObject panel = new GameObject("Panel");
        // The panel starts inactive, so tests can detect the dialogue opening through
        // panel.activeSelf.
        panel.SetActive(false);
        TextMeshProUGUI text = panel.AddComponent<TextMeshProUGUI>();
        Engine.Set(dialogue, "backGround", panel);
        Engine.Set(dialogue, "dialogueText", text);
        Engine.Set(dialogue, "contentMassage", lines.ToList());
        return (dialogue, panel, text);
    }

    protected static (DialogueScript dialogue, GameObject panel, TextMeshProUGUI text) Npc(float x, params string[] lines)
    {
        GameObject npc = new GameObject("NPC");
        npc.transform.position = new Vector3(x, 0);
        return Dialogue(Zone(npc), lines);
    }

    protected static GameObject Shot()
    {
        GameObject shot = new GameObject("Projectile");
        // The template stays inactive in the scene. Shots() filters it out through activeSelf, so
        // only fired copies are counted.
        shot.SetActive(false);
        shot.AddComponent<Projectile>();
        shot.AddComponent<Rigidbody2D>();
        CircleCollider2D collider = shot.AddComponent<CircleCollider2D>();
        collider.radius = 0.1f;
        collider.isTrigger = true;
        return shot;
    }

    protected static List<GameObject> Shots() => Engine.Scene.Where(o => o.activeSelf && o.GetComponent<Projectile>() != null).ToList();

    protected static RangedEnemyAI Enemy(Vector3 at, params Vector3[] patrol)
    {
        GameObject enemy = new GameObject("Enemy");
        enemy.transform.position = at;
        enemy.AddComponent<SpriteRenderer>();
        enemy.AddComponent<BoxCollider2D>();
        RangedEnemyAI ai = enemy.AddComponent<RangedEnemyAI>();
        // Each patrol position becomes its own Point object, whose transform fills the
        // patrolPoints array in order.
        Engine.Set(ai, "patrolPoints", patrol.Select(p => new GameObject("Point") { transform = { position = p } }.transform).ToArray());
        // Each enemy gets its own inactive shot template.
        Engine.Set(ai, "projectilePrefab", Shot());
        Engine.Set(ai, "attackSprite", new Sprite { name = "attack" });
        return ai;
    }

    protected static CutSceneWalkScripting Walker(params string[] commands)
    {
        GameObject walker = new GameObject("Walker");
        walker.AddComponent<SpriteRenderer>();
        CutSceneWalkScripting walk = walker.AddComponent<CutSceneWalkScripting>();
        foreach (string direction in new[] { "up", "down", "left", "right" })
        {
            // The sprites are named after their direction, which lets tests read the facing from
            // sprite.name.
            Engine.Set(walk, direction + "Sprite", new Sprite { name = direction });
        }
        Engine.Set(walk, "commands", commands.ToList());
        return walk;
    }
}
