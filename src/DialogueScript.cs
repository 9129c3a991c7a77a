/*
 * Types dialogue entries letter by letter into a TextMeshPro text, with a typing sound and longer
 * pauses after punctuation. It disables the player's Controller while a box is open. The talk keys
 * are read in LateUpdate only while canStart is set. Text inside curly braces is never shown; it
 * is run as a command that changes speed, closes the box, skips, or steps back. currentMassage,
 * typingDone and typingCoroutine are changed by TriggerMassage, TypeText, CommandManager and
 * SkipTyping, so the entry index moves in several places.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public class DialogueScript : MonoBehaviour
{
    [SerializeField] private ColliderTrigger colliderw;
    [Header("Typing Settings")]
    [SerializeField] private GameObject backGround;
    /// <summary>
    /// This is the base delay in seconds per letter. TriggerMassage resets currentTspeed to it each
    /// time.
    /// </summary>
    [SerializeField] private float typingSpeed = 0.05f;
    [SerializeField] private TextMeshProUGUI dialogueText;
    [SerializeField] private List<string> contentMassage;
    private Coroutine typingCoroutine;
    /// <summary>
    /// True while TypeText is working on the current entry. SkipTyping uses it to decide whether to
    /// finish that entry or start the next.
    /// </summary>
    public bool typingDone = false;

    [Header("Sound Effects")]
    [SerializeField] private AudioSource typingSound; 
    [SerializeField] private float soundVolume = 0.5f;
    public bool isEnd = false;
    private int currentMassage = 0;
    public bool isTriggered = false;
    /// <summary>
    /// Between '{' and '}' letters are collected as a command name instead of being shown.
    /// </summary>
    private bool inTextCommand = false;
    [SerializeField] private Controller controller;
    private float currentTspeed;
    private Coroutine timerCoroutine;
    public bool canStart;
    private void Start()
    {
        // Start requires an object tagged "Player" that has a Controller.
        controller = GameObject.FindWithTag("Player").GetComponent<Controller>();
        currentTspeed = typingSpeed;
    }

    public void TriggerMassage()
    {
        isTriggered = true;
        controller.enabled = false;
        currentTspeed = typingSpeed;
        // Past the last entry, the call only closes the box and gives control back.
        if (currentMassage >= contentMassage.Count)
        {
            endMessage();
            return;
        }

        backGround.SetActive(true);

        // An entry containing "{timer(" is not typed at once: the number in its "{timer(N)}" is the
        // delay in seconds, then it is typed with the background hidden meanwhile.
        if (!typingDone && !contentMassage[currentMassage].Contains("{timer("))
        {
            typingCoroutine = StartCoroutine(TypeText(contentMassage[currentMassage]));
        }else if (contentMassage[currentMassage].Contains("{timer("))
        {
            // Only whole seconds are read. The tag stays in the entry, and TypeText later runs it
            // as the command "timer(N)", which matches no case.
            int time = System.Convert.ToInt32(Regex.Match(contentMassage[currentMassage], @"\{timer\((\d+)\)").Groups[1].Value);
            backGround.SetActive(false);
            // Any pending delay is cancelled so only one Timer types this entry.
            if (timerCoroutine != null) StopCoroutine(timerCoroutine);
            timerCoroutine = StartCoroutine(Timer(time));
        }
    }

    public void endMessage()
    {
        StopCoroutine(typingCoroutine);
        controller.enabled = true;
        backGround.SetActive(false);

    }

    private IEnumerator Timer(int time)
    {
        // After the delay the entry at the current index is typed, so that index must not change
        // meanwhile.
        yield return new WaitForSeconds(time);
        backGround.SetActive(true);
        typingCoroutine = StartCoroutine(TypeText(contentMassage[currentMassage]));
    }
    private IEnumerator TypeText(string text)
    {
        string command = "";
        // This is set at once, so a key press during typing skips the entry instead of starting
        // another.
        typingDone = true;

        dialogueText.text = "";
        foreach (char letter in text.ToCharArray())
        {
            if (letter != '{' && letter != '}' && !inTextCommand) {
                PlayTypingSound(letter);


                if (IsPunctuation(letter))
                {
                    // A punctuation mark waits four steps before it appears, plus the normal step
                    // after it. At 0.05 that is 0.2 s plus 0.05 s.
                    yield return new WaitForSeconds(currentTspeed * 4);
                }

                dialogueText.text += letter;

                yield return new WaitForSeconds(currentTspeed);
            }else if(letter == '{')
            {
                inTextCommand = true;
            }else if(letter == '}')
            {
                inTextCommand = false;
                CommandManager(command);
                // yield break ends the loop after these commands, so the increment below is never
                // reached for them.
                if (command == "end" || command == "fullSkip" || command == "noLast") yield break;
                command = "";
            }
            else
            {
                command += letter;
            }
        }
        // Reached only when no command stopped the coroutine; "end" and "fullSkip" advance the
        // index themselves, "noLast" moves it back.
        currentMassage++;
        typingDone = false;
        isEnd = false;
    }

    void CommandManager(string command)
    {
        switch (command)
        {
            case "end":
                StopCoroutine(typingCoroutine);
                backGround.SetActive(false);
                typingDone = false;
                currentMassage++;
                canStart = false;
                controller.enabled = true;
                break;

            case "start":
                backGround.SetActive(true);
                break;

            case "skip":
                // The remaining letters come with no delay until the next TriggerMassage resets
                // the speed.
                currentTspeed = 0f;
                break;

            case "fullSkip":
                StopCoroutine(typingCoroutine);
                // Shows the whole entry with every tag removed, then advances and opens the next
                // entry at once.
                dialogueText.text = Regex.Replace(contentMassage[currentMassage], @"\{[^}]*\}", string.Empty);
                typingDone = false;
                currentMassage++;
                TriggerMassage();
                break;

            case "normal":
                // This is a fixed value, independent of typingSpeed.
                currentTspeed = 0.09f;
                break;

            case "delay":
                // Adds one full second per letter, so 0.05 becomes 1.05.
                currentTspeed++;
                break;

            case "fast":
                currentTspeed = 0.001f;
                break;

            case "noLast":

                typingDone = false;
                StopCoroutine(typingCoroutine);
                backGround.SetActive(false);
                controller.enabled = true;
                // Steps back two entries, but not before the first, since the natural increment
                // never runs after StopCoroutine.
                currentMassage = System.Math.Max(currentMassage - 2, 0);
                isTriggered = false;
                break;
        }
    }

    void PlayTypingSound(char c)
    {
        
        if (typingSound != null && !char.IsWhiteSpace(c))
        {
            // Pitch is random between 0.8 and 1.2 for each letter, and whitespace makes no sound.
            typingSound.pitch = Random.Range(0.8f, 1.2f); 
            typingSound.volume = soundVolume; 
            typingSound.PlayOneShot(typingSound.clip); 
        }
    }

    
    

    public void SkipTyping()
    {
        if (typingDone)
        {

            StopCoroutine(typingCoroutine);
            // Shows the entry without its tags and advances the index. Commands in the untyped
            // part are not run.
            dialogueText.text = Regex.Replace(contentMassage[currentMassage], @"\{[^}]*\}", string.Empty);
            typingDone = false;
            currentMassage++;
            isEnd = false;
        }
        else
        {
            TriggerMassage();
        }
    }

    private bool IsPunctuation(char c)
    {
        // Only these six characters get the longer pause.
        char[] punctuation = { '.', ',', '!', '?', ';', ':' };
        return System.Array.IndexOf(punctuation, c) >= 0;
    }

    private void LateUpdate()
    {
        if (canStart == true)
        {
            // E, Space or keypad Enter each advance the dialogue, while canStart is set.
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.E))
            {

                SkipTyping();
            }
        }
    }
}
