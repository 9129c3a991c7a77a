/*
 * Plays a scripted sequence for this sprite. Each command string names an action and carries a
 * number, so the object can walk in four directions, wait, open a dialogue, or set an enemy's HP
 * to zero. A single index and the isExecuting flag are shared by Update, the move coroutine and
 * AddCommand. Only one command is active at a time, and the next one starts only from
 * CompleteCurrentCommand.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// Runs a list of text commands one after another, starting in Start; each command ends by calling
/// CompleteCurrentCommand, either from the timer, the move coroutine, or at once for the others.
/// </summary>
public class CutSceneWalkScripting : MonoBehaviour
{
    [Header("Walk Creator")]

    [SerializeField] private List<string> commands;

    [Header("Direction Sprites")]
    [SerializeField] private Sprite upSprite;
    [SerializeField] private Sprite downSprite;
    [SerializeField] private Sprite leftSprite;
    [SerializeField] private Sprite rightSprite;

    [SerializeField] private DialogueScript dlScript;
    private Animator animator;
    [SerializeField] private RangedEnemyAI ai_Enemy;
    private Transform thisTransform;
    private SpriteRenderer spriteRenderer;
    /// <summary>
    /// This is the index of the running command. It moves only in CompleteCurrentCommand,
    /// StartCommands, AddCommand and ClearCommands.
    /// </summary>
    private int currentCommandIndex = 0;
    private bool isExecuting = false;
    /// <summary>
    /// Holds the seconds left for a timer or wait command. Update completes the command once it
    /// reaches zero or below.
    /// </summary>
    private float timer = 0f;

    private void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        thisTransform = transform;
        animator = GetComponent<Animator>();

        StartCommands();
    }


    private void StartCommands()
    {
        if (commands != null && commands.Count > 0)
        {
            currentCommandIndex = 0;
            isExecuting = true;
            ExecuteCommand(commands[0]);
        }
    }


    private void Update()
    {
        if (!isExecuting) return;

        // Move commands leave the timer at 0, so Update does nothing while a move coroutine runs.
        if (timer > 0)
        {
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                CompleteCurrentCommand();
            }
        }
    }

    private void ExecuteCommand(string command)
    {
        // The type is the text with any parenthesised part removed. For example, "Up(3)" gives
        // type "up" and value 3.
        string commandType = ParseCommandType(command);
        float commandValue = ParseCommandValue(command);

        switch (commandType.ToLower())
        {
            case "timer":
                timer = commandValue;
                Debug.Log($"Таймер на {commandValue} секунд");
                // A zero or negative time must complete here, because Update only counts down a
                // positive timer and the sequence would otherwise stall.
                if (timer <= 0) CompleteCurrentCommand();
                break;

            case "up":
                spriteRenderer.sprite = upSprite;
                Move(Vector2.up, commandValue);
                break;

            case "down":
                spriteRenderer.sprite = downSprite;
                Move(Vector2.down, commandValue);
                break;

            case "left":
                spriteRenderer.sprite = leftSprite;
                Move(Vector2.left, commandValue);
                break;

            case "right":
                spriteRenderer.sprite = rightSprite;
                Move(Vector2.right, commandValue);
                break;

            case "wait":
                timer = commandValue;
                Debug.Log($"Ожидание {commandValue} секунд");
                if (timer <= 0) CompleteCurrentCommand();
                break;

            case "dlact":
                // canStart is set first so the dialogue can later be advanced by key. The command
                // completes at once, without waiting for the dialogue to finish.
                dlScript.canStart = true;
                dlScript.TriggerMassage();
                Debug.LogWarning("DlScript");
                CompleteCurrentCommand();
                break;

            case "die":
                ai_Enemy.HP = 0;
                CompleteCurrentCommand();
                break;

            default:
                Debug.LogWarning($"Неизвестная команда: {commandType}");
                // Unknown commands are skipped so the rest of the sequence still runs.
                CompleteCurrentCommand();
                break;
        }
    }
    

    private void Move(Vector2 direction, float distance)
    {
        StartCoroutine(MoveOverTime(direction, distance));
    }

    private IEnumerator MoveOverTime(Vector2 direction, float distance)
    {
        Vector3 startPosition = transform.position;
        Vector3 targetPosition = startPosition + (Vector3)(direction * distance);
        // The object moves at 2 units per second, so a distance of 4 takes 2 seconds. A distance
        // of zero or less skips the loop and snaps to the target in the same call.
        float duration = distance / 2;
        float elapsedTime = 0f;

        while (elapsedTime < duration)
        {
            // The fraction goes from 0 toward 1. The snap after the loop covers the last partial
            // frame.
            transform.position = Vector3.Lerp(startPosition, targetPosition, elapsedTime / duration);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        transform.position = targetPosition;
        CompleteCurrentCommand();
    }

    private void CompleteCurrentCommand()
    {
        // The index is raised before the check, so after the last command it equals Count.
        currentCommandIndex++;

        if (currentCommandIndex < commands.Count)
        {
            ExecuteCommand(commands[currentCommandIndex]);
        }
        else
        {
            isExecuting = false;
            Debug.Log("Все команды выполнены!");
        }
    }

    private string ParseCommandType(string command)
    {
        // For example, " Wait(1.5) " gives "wait".
        return Regex.Replace(command, @"\([^)]*\)", "").Trim().ToLower();
    }

    private float ParseCommandValue(string command)
    {
        try
        {
            // Prefers the number inside parentheses, whole or with a decimal point; otherwise all
            // digits in the text are joined, so "up 1 2" gives 12.
            var match = Regex.Match(command, @"\((\d+(\.\d+)?)\)");
            if (match.Success)
            {
                // Group 2 exists only when there is a decimal part. "(1.5)" is parsed with the
                // invariant culture to 1.5, and "(3)" is parsed as an integer to 3.
                return match.Groups[2].Success ? float.Parse(match.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) : int.Parse(match.Groups[1].Value);
            }
            else
            {
                string stringedNumbers = Regex.Replace(command, @"[^\d]", "");
                if (!string.IsNullOrEmpty(stringedNumbers))
                {
                    // A digit string too long for int throws OverflowException, which the catch
                    // turns into 0.
                    return int.Parse(stringedNumbers);
                }
            }

            // Text with no digits gives 0, which completes timer and wait commands at once and
            // makes moves zero-length.
            return 0;
        }
        catch
        {
            Debug.LogError($"Ошибка парсинга значения из команды: {command}");
            return 0;
        }
    }

    public void AddCommand(string command)
    {
        if (commands == null)
            commands = new List<string>();

        commands.Add(command);

        // Appending while a sequence runs only extends it; when idle the sequence goes on from the
        // new command.
        if (!isExecuting)
        {
            // The index points at the new last element, so a finished sequence continues only with
            // the added command.
            currentCommandIndex = commands.Count - 1;
            isExecuting = true;
            ExecuteCommand(commands[currentCommandIndex]);
        }
    }

    public void ClearCommands()
    {
        // This resets the list, flag, index and timer. A move coroutine that is already running is
        // not stopped here, and it still calls CompleteCurrentCommand when it ends.
        commands?.Clear();
        isExecuting = false;
        currentCommandIndex = 0;
        timer = 0f;
    }
}
