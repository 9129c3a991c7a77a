/*
 * Lets a 2D trigger area switch a DialogueScript on while an object tagged "Player" is inside it.
 * Entering sets the script's canStart flag and leaving clears it, and DialogueScript only reads
 * its talk keys while that flag is set. Start resolves the DialogueScript reference from the
 * inspector or from the hierarchy, and only logs a warning if none is found. The isTriggered flag
 * also sets the color of the editor gizmo drawn over the collider.
 */
using UnityEngine;

public class ColliderTrigger : MonoBehaviour
{
    [SerializeField] private DialogueScript scDial;

    private bool isTriggered = false;
    private GameObject playerInRange;
    private void Start()
    {
        // Если в инспекторе не назначен, пробуем найти
        if (scDial == null)
        {
            // The search goes from this object, then its parents, then its children, and stops at
            // the first one found.
            scDial = GetComponent<DialogueScript>();

            if (scDial == null)
            {
                scDial = GetComponentInParent<DialogueScript>();
                if (scDial == null)
                {
                    scDial = GetComponentInChildren<DialogueScript>();
                }
            }
        }

        // Проверяем, найден ли компонент
        if (scDial == null)
        {
            Debug.LogWarning("DialogueScript не найден! Назначьте в инспекторе или добавьте на объект.");
        }
    }



    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
                scDial.canStart = true;
                isTriggered = true;
                ShowHint(true);
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            scDial.canStart = false;
            isTriggered = false;
            ShowHint(false);
        }
    }
    /// <summary>
    /// Only the show case does anything, by logging the key hint. Hiding does nothing.
    /// </summary>
    private void ShowHint(bool show)
    {
        if (show)
        {
            Debug.Log("Подсказка: Нажмите E для взаимодействия");
        }
    }

    // Визуализация в редакторе
    private void OnDrawGizmos()
    {
        Collider2D collider = GetComponent<Collider2D>();
        if (collider != null)
        {
            // The gizmo is green at 30% alpha while the player is inside, and yellow otherwise.
            Gizmos.color = isTriggered ? new Color(0, 1, 0, 0.3f) : new Color(1, 1, 0, 0.3f);

            if (collider is BoxCollider2D box)
            {
                // The offset is added to the world position without the transform's rotation or
                // scale.
                Gizmos.DrawCube(transform.position + (Vector3)box.offset, box.size);
            }
            else if (collider is CircleCollider2D circle)
            {
                // Only box and circle colliders are drawn. Any other Collider2D shape gets no
                // gizmo.
                Gizmos.DrawSphere(transform.position + (Vector3)circle.offset, circle.radius);
            }
        }
    }
}
