// Plays Unity's part for the scripts in src/: builds one scene from them, then reads lines
// "KEY SECONDS" from standard input, holds that key (or none for "-") and steps frames of 0.02 s.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;

// Each input line's seconds are divided by this step: "RightArrow 1" runs 50 frames, and at
// Controller's speed of 5 the player moves about 5 units to the right.
const float Frame = 0.02f;

// The "Player" tag is set at construction, before any frame runs; Controller then moves this
// object with the arrow keys.
GameObject player = new GameObject("Player") { tag = "Player" };
Controller controller = player.AddComponent<Controller>();
player.AddComponent<BoxCollider2D>();

GameObject npc = new GameObject("NPC");
npc.transform.position = new Vector3(4, 0);
// A 3×3 trigger box centred at x 4. The stub's box test is strict, so the player's 1×1 box at y 0
// touches it only while the player's x is strictly between 2 and 6.
BoxCollider2D zone = npc.AddComponent<BoxCollider2D>();
zone.size = new Vector2(3, 3);
zone.isTrigger = true;
npc.AddComponent<ColliderTrigger>();
DialogueScript dialogue = npc.AddComponent<DialogueScript>();
GameObject panel = new GameObject("Dialogue panel");
// The panel starts hidden. Engine.Set writes the script's fields by name and throws
// MissingFieldException if a name matches no field of DialogueScript.
panel.SetActive(false);
TextMeshProUGUI text = panel.AddComponent<TextMeshProUGUI>();
AudioSource typing = npc.AddComponent<AudioSource>();
typing.clip = new AudioClip { name = "typing" };
Engine.Set(dialogue, "backGround", panel);
Engine.Set(dialogue, "dialogueText", text);
Engine.Set(dialogue, "typingSound", typing);
// The tests expect {fast} to type faster, {timer(1)} to keep the panel hidden for about a second
// first, and {end} to hide the panel after the text before it.
Engine.Set(dialogue, "contentMassage", new List<string>
{
    "Hello, traveller!", "{fast}The road east is closed.{normal}", "{timer(1)}Did you hear that?", "Take care.{end}"
});

GameObject enemyObject = new GameObject("Ranged enemy");
enemyObject.transform.position = new Vector3(12, 0);
enemyObject.AddComponent<SpriteRenderer>();
enemyObject.AddComponent<BoxCollider2D>();
RangedEnemyAI enemy = enemyObject.AddComponent<RangedEnemyAI>();
GameObject shot = new GameObject("Projectile");
// The prefab stays inactive, so the engine neither starts it nor checks its collider; the stub's
// Instantiate makes each copy active.
shot.SetActive(false);
shot.AddComponent<Projectile>();
shot.AddComponent<Rigidbody2D>();
CircleCollider2D shotCollider = shot.AddComponent<CircleCollider2D>();
shotCollider.radius = 0.1f;
// As a trigger, the shot gets OnTriggerEnter2D from any collider it meets, and Projectile destroys
// itself on anything but its owner.
shotCollider.isTrigger = true;
Engine.Set(enemy, "patrolPoints", new[] { Point(12, 0), Point(12, 3) });
Engine.Set(enemy, "projectilePrefab", shot);
Engine.Set(enemy, "idleSprite", new Sprite { name = "idle" });
Engine.Set(enemy, "attackSprite", new Sprite { name = "attack" });
foreach (string sound in new[] { "shootSound", "deathSound", "detectionSound" })
{
    // Each sound field gets its own AudioSource, so the three are separate components on the
    // enemy.
    Engine.Set(enemy, sound, enemyObject.AddComponent<AudioSource>());
}

GameObject wall = new GameObject("Wall") { tag = "Wall" };
wall.transform.position = new Vector3(9, 0);
// A solid 1×3 box at x 9, between the zone and the enemy. It is not a trigger, but a trigger shot
// still raises OnTriggerEnter2D on it.
wall.AddComponent<BoxCollider2D>().size = new Vector2(1, 3);

GameObject walker = new GameObject("Walker");
walker.transform.position = new Vector3(0, 6);
SpriteRenderer walkerSprite = walker.AddComponent<SpriteRenderer>();
CutSceneWalkScripting walk = walker.AddComponent<CutSceneWalkScripting>();
foreach (string direction in new[] { "up", "down", "left", "right" })
{
    Engine.Set(walk, direction + "Sprite", new Sprite { name = direction });
}
Engine.Set(walk, "dlScript", dialogue);
Engine.Set(walk, "ai_Enemy", enemy);
// The command-line arguments are handed to the walker unchanged, as its list of commands.
Engine.Set(walk, "commands", args.ToList());

// Prints the gizmo lines once, before the first frame.
Engine.DrawGizmos();
int frames = 0;
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Blank lines are skipped without stepping a frame.
    if (parts.Length == 0) continue;
    KeyCode key = default;
    // "-" holds no key; a name outside KeyCode is reported, and that line runs no frame.
    if (parts[0] != "-" && !Enum.TryParse(parts[0], out key))
    {
        Console.WriteLine($"Unknown key: {parts[0]}");
        continue;
    }
    // Hold replaces the held keys, and the key counts as just pressed only on the first frame
    // stepped for this line.
    Engine.Hold(parts[0] == "-" ? new KeyCode[0] : new[] { key });
    // "E 0.1" runs 5 frames, and without a seconds value one frame runs. A value that float.Parse
    // rejects throws and ends the program.
    int count = parts.Length > 1 ? (int)Math.Round(float.Parse(parts[1], CultureInfo.InvariantCulture) / Frame) : 1;
    for (int i = 0; i < count; i++, frames++)
    {
        Engine.Step(Frame);
    }
    // A destroyed object leaves Engine.Scene at the end of its frame, so once the enemy object is
    // destroyed this prints "gone".
    string enemyState = Engine.Scene.Contains(enemyObject) ? $"{enemyObject.transform.position} HP {enemy.HP}" : "gone";
    // The inactive prefab is left out, so only its active copies count.
    int projectiles = Engine.Scene.Count(o => o.activeSelf && o.GetComponent<Projectile>() != null);
    Console.WriteLine($"[{frames * Frame:F2} s] player {player.transform.position} control {(controller.enabled ? "on" : "off")}"
        + $" | dialogue \"{text.text}\" {(panel.activeSelf ? "shown" : "hidden")}"
        + $" | walker {walker.transform.position} {walkerSprite.sprite?.name ?? "no sprite"}"
        + $" | enemy {enemyState} | projectiles {projectiles}");
}

// Patrol points are bare objects with only a Transform; the enemy is given their transforms.
Transform Point(float x, float y)
{
    GameObject point = new GameObject("Patrol point");
    point.transform.position = new Vector3(x, y);
    return point.transform;
}
