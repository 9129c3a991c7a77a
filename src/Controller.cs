using UnityEngine;

/// <summary>
/// Moves the player with the arrow keys; DialogueScript turns it off while a dialogue runs.
/// </summary>
public class Controller : MonoBehaviour
{
    [SerializeField] private float speed = 5f;

    private void Update()
    {
        Vector3 movement = Vector3.zero;

        if (Input.GetKey(KeyCode.LeftArrow)) movement.x -= 1;
        if (Input.GetKey(KeyCode.RightArrow)) movement.x += 1;
        if (Input.GetKey(KeyCode.DownArrow)) movement.y -= 1;
        if (Input.GetKey(KeyCode.UpArrow)) movement.y += 1;

        transform.Translate(movement * speed * Time.deltaTime);
    }
}
