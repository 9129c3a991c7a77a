/*
 * Drives a 2D ranged enemy through five states: patrol, wait, chase, attack and retreat. Each
 * frame Update measures the distance to the Player-tagged object, lets UpdateState pick a state
 * from distance bands, and then runs that state's behavior, which can switch state itself.
 * Movement goes through MoveTowardsTarget, which steps along one axis at a time, and TryMove,
 * which undoes any step that overlaps a Player or Wall collider. An attack is a coroutine: a
 * windup, then a projectile, then a cooldown that Update counts down. Damage lowers HP, and the
 * next Update calls Die, which fades the sprite and destroys the object after two seconds.
 */
using System.Collections;
using UnityEngine;

public class RangedEnemyAI : MonoBehaviour
{
    [Header("Health")]
    public int HP = 2;
    /// <summary>
    /// Seconds between re-picks of the movement axis in MoveTowardsTarget.
    /// </summary>
    public float switchCooldown = 0.5f;

    [Header("Detection")]
    [SerializeField] private float detectionRange = 7f;
    /// <summary>
    /// Past this distance, any state other than Patrol or Wait drops back to Patrol and detection
    /// is cleared.
    /// </summary>
    [SerializeField] private float maxChaseDistance = 10f;

    [Header("Movement")]
    [SerializeField] private float speed = 2f;
    [SerializeField] private float stoppingDistance = 4f;
    /// <summary>
    /// Closer than this the enemy retreats. The attack band runs from this value up to attackRange.
    /// </summary>
    [SerializeField] private float retreatDistance = 3f;
    [SerializeField] private float pointReachDistance = 0.2f;
    [SerializeField] private float waitTimeAtPoint = 1f;

    [Header("Patrol")]
    [SerializeField] private Transform[] patrolPoints;

    /// <summary>
    /// Also the distance from the player that CalculateChasePosition aims for.
    /// </summary>
    [SerializeField] private float attackRange = 6f;
    [SerializeField] private float attackCooldown = 2f;
    [Header("Ranged Attack")]
    [SerializeField] private GameObject projectilePrefab;
    [SerializeField] private Transform firePoint;
    [SerializeField] private float projectileSpeed = 8f;
    [SerializeField] private int attackDamage = 1;

    [Header("Visuals")]
    [SerializeField] private Sprite idleSprite;
    [SerializeField] private Sprite attackSprite;
    [SerializeField] private GameObject attackWindupEffect;

    [SerializeField] private AudioSource shootSound;
    [SerializeField] private AudioSource deathSound;
    [SerializeField] private AudioSource detectionSound;

    private Transform player;
    private SpriteRenderer spriteRenderer;
    private Color originalColor;
    private bool isDead = false;
    /// <summary>
    /// Current movement axis. A blocked step in TryMove flips it.
    /// </summary>
    private bool isMovingHorizontal = true;
    /// <summary>
    /// Stays false during the cooldown. Update sets it back to true when attackTimer reaches zero.
    /// </summary>
    private bool canAttack = true;
    /// <summary>
    /// Delay between the start of the windup visuals and the shot.
    /// </summary>
    private float windupTime = 0.5f;

    private EnemyState currentState = EnemyState.Patrol;
    private int currentPatrolIndex = 0;
    private float waitTimer = 0f;
    private float switchTimer = 0f;
    private float attackTimer = 0f;
    /// <summary>
    /// True while AttackWindup runs. It blocks UpdateState and stops a second windup from starting.
    /// </summary>
    private bool isAttackWindup = false;
    /// <summary>
    /// Once set, only the maxChaseDistance check in UpdateState clears it.
    /// </summary>
    private bool playerDetected = false;
    /// <summary>
    /// Cached each frame in Update. AttackWindup reads it after its yield, so it sees the value
    /// from the latest Update.
    /// </summary>
    private float distanceToPlayer;

    private enum EnemyState
    {
        Patrol,
        Chase,
        Attack,
        Retreat,
        Wait
    }

    void Start()
    {
        // The player is looked up once, and every later distance check and aim uses this cached
        // Transform.
        player = GameObject.FindGameObjectWithTag("Player").transform;
        spriteRenderer = GetComponent<SpriteRenderer>();

        if (spriteRenderer == null)
        {
            // Falls back to a renderer on a child object when the sprite is not on this object.
            spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        }

        if (spriteRenderer != null)
        {
            // Saved so DamageEffect can restore the tint after the red flash.
            originalColor = spriteRenderer.color;
        }

        if (firePoint == null)
        {
            // Without a fire point, shots start from the enemy's own position.
            firePoint = transform;
        }

        // Initialize patrol if points exist
        if (patrolPoints != null && patrolPoints.Length > 0)
        {
            currentState = EnemyState.Patrol;
            // The index moves from 0 to 1 before the first move. With points A, B and C the enemy
            // heads for B first. With a single point, (0 + 1) % 1 = 0.
            SetNextPatrolPoint();
        }
        else
        {
            // If no patrol points, start in waiting state
            currentState = EnemyState.Wait;
        }
    }

    void Update()
    {
        if (isDead || player == null)
            return;

        if (HP <= 0)
        {
            Die();
            return;
        }

        // Vector2.Distance ignores z, so only the 2D plane counts.
        distanceToPlayer = Vector2.Distance(transform.position, player.position);

        // Determine current state based on conditions
        UpdateState(distanceToPlayer);

        // Execute behavior based on current state
        switch (currentState)
        {
            case EnemyState.Patrol:
                PatrolBehavior();
                break;
            case EnemyState.Wait:
                WaitBehavior();
                break;
            case EnemyState.Chase:
                ChaseBehavior();
                break;
            case EnemyState.Attack:
                AttackBehavior();
                break;
            case EnemyState.Retreat:
                RetreatBehavior();
                break;
        }

        // Attack cooldown update
        if (!canAttack)
        {
            // The cooldown starts when the shot fires. With attackCooldown 2, canAttack returns
            // about two seconds after the shot.
            attackTimer -= Time.deltaTime;
            if (attackTimer <= 0)
            {
                canAttack = true;
            }
        }
    }

    void UpdateState(float distance)
    {
        if (isAttackWindup)
        {
            return; // Don't change state during attack windup
        }

        // If too far from player, return to patrol/wait
        if (distance > maxChaseDistance && currentState != EnemyState.Patrol && currentState != EnemyState.Wait)
        {
            // The state goes back to Patrol even with no patrol points. PatrolBehavior then moves
            // it on to Wait.
            currentState = EnemyState.Patrol;
            playerDetected = false;
            return;
        }

        // Base states based on player distance
        if (distance <= detectionRange && !playerDetected)
        {
            // Detection latches, so the sound plays once per detection and not every frame.
            playerDetected = true;
            if (detectionSound != null)
                detectionSound.Play();
        }

        // With the default values (retreat 3, attack 6, detection 7, max chase 10), a distance of
        // 2 gives Retreat, 5 gives Attack if the cooldown is over, and 6.5 or 8 gives Chase.
        // Attack is not replaced in the first three bands; AttackBehavior handles leaving it.
        if (playerDetected)
        {
            if (distance < retreatDistance)
            {
                if (currentState != EnemyState.Retreat && currentState != EnemyState.Attack)
                {
                    currentState = EnemyState.Retreat;
                }
            }
            else if (distance <= attackRange && distance >= retreatDistance)
            {
                // During the cooldown the state is left as it was, such as Retreat or Chase, so
                // the enemy keeps moving between shots.
                if (currentState != EnemyState.Attack && canAttack)
                {
                    currentState = EnemyState.Attack;
                }
            }
            else if (distance <= detectionRange && distance > attackRange)
            {
                if (currentState != EnemyState.Chase && currentState != EnemyState.Attack)
                {
                    currentState = EnemyState.Chase;
                }
            }
            else if (distance > attackRange && distance <= maxChaseDistance)
            {
                if (currentState != EnemyState.Chase)
                {
                    currentState = EnemyState.Chase;
                }
            }
        }
        else
        {
            if (currentState != EnemyState.Patrol && currentState != EnemyState.Wait)
            {
                // An enemy that was never detected returns to Patrol, or to Wait when there are no
                // patrol points.
                currentState = patrolPoints.Length > 0 ? EnemyState.Patrol : EnemyState.Wait;
            }
        }
    }

    void PatrolBehavior()
    {
        if (patrolPoints == null || patrolPoints.Length == 0)
        {
            currentState = EnemyState.Wait;
            return;
        }

        float distanceToPatrolPoint = Vector2.Distance(transform.position, patrolPoints[currentPatrolIndex].position);

        if (distanceToPatrolPoint <= pointReachDistance)
        {
            // On arrival the enemy pauses. The index moves on only when the wait ends in
            // WaitBehavior.
            currentState = EnemyState.Wait;
            waitTimer = waitTimeAtPoint;
        }
        else
        {
            MoveTowardsTarget(patrolPoints[currentPatrolIndex].position);
        }
    }

    void WaitBehavior()
    {
        // With no patrol points this branch never leaves Wait, and the timer just keeps falling.
        waitTimer -= Time.deltaTime;
        if (waitTimer <= 0)
        {
            if (patrolPoints.Length > 0)
            {
                SetNextPatrolPoint();
                currentState = EnemyState.Patrol;
            }
        }
    }

    void SetNextPatrolPoint()
    {
        if (patrolPoints == null || patrolPoints.Length == 0)
            return;

        // The index wraps around: with three points, index 2 goes back to 0.
        currentPatrolIndex = (currentPatrolIndex + 1) % patrolPoints.Length;
    }

    void ChaseBehavior()
    {
        // This is the same attack band as in UpdateState, so an attack can start in the same frame
        // the enemy reaches range.
        if (distanceToPlayer <= attackRange && distanceToPlayer >= retreatDistance && canAttack)
        {
            currentState = EnemyState.Attack;
            return;
        }

        Vector3 chasePosition = CalculateChasePosition();
        MoveTowardsTarget(chasePosition);
    }

    Vector3 CalculateChasePosition()
    {
        Vector3 directionToPlayer = (player.position - transform.position).normalized;

        // The target is the point on the player-to-enemy line at attackRange from the player. With
        // the enemy at (10,0), the player at (0,0) and range 6, the direction is (-1,0) and the
        // target is (6,0).
        Vector3 targetPosition = player.position - (directionToPlayer * attackRange);

        return targetPosition;
    }

    void AttackBehavior()
    {
        // The enemy stands still while attacking and only turns to face the player.
        LookAtPlayer();
        // isAttackWindup ensures that only one windup coroutine is running at a time.
        if (canAttack && !isAttackWindup)
        {
            StartCoroutine(AttackWindup());
        }

        // If player moves too far/close, change state
        if (distanceToPlayer > attackRange || distanceToPlayer < retreatDistance)
        {
            // This exit works even during the windup, because the coroutine keeps running and
            // fires anyway.
            currentState = distanceToPlayer < retreatDistance ? EnemyState.Retreat : EnemyState.Chase;
        }
    }

    void RetreatBehavior()
    {
        Vector3 retreatDirection = (transform.position - player.position).normalized;
        // Only the direction matters, because MoveTowardsTarget uses just the sign of the offset
        // on the dominant axis.
        Vector3 retreatPosition = transform.position + (retreatDirection * 2f); // Retreat path

        MoveTowardsTarget(retreatPosition);

        // Once back in the attack band, the enemy attacks if it can. During the cooldown it
        // chases, which moves it toward the attackRange ring.
        if (distanceToPlayer >= retreatDistance && distanceToPlayer <= attackRange)
        {
            if (canAttack)
            {
                currentState = EnemyState.Attack;
            }
            else
            {
                currentState = EnemyState.Chase;
            }
        }
        else if (distanceToPlayer > attackRange)
        {
            currentState = EnemyState.Chase;
        }
    }

    void LookAtPlayer()
    {
        if (player == null)
            return;

        Vector3 directionToPlayer = player.position - transform.position;

        // Facing flips only when the horizontal offset dominates. A mostly vertical offset keeps
        // the current facing.
        if (Mathf.Abs(directionToPlayer.x) > Mathf.Abs(directionToPlayer.y))
        {
            if (directionToPlayer.x > 0)
            {
                transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
            }
            else
            {
                transform.localScale = new Vector3(-Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
            }
        }
    }

    IEnumerator AttackWindup()
    {
        isAttackWindup = true;

        if (attackWindupEffect != null)
        {
            attackWindupEffect.SetActive(true);
        }

        if (attackSprite != null && spriteRenderer != null)
        {
            spriteRenderer.sprite = attackSprite;
        }

        // If the enemy dies during this wait, StopAllCoroutines in Die ends the coroutine before
        // the shot.
        yield return new WaitForSeconds(windupTime);

        // The shot aims at where the player is when the windup ends, not where the player was when
        // it began.
        ShootProjectile();

        if (attackWindupEffect != null)
        {
            attackWindupEffect.SetActive(false);
        }

        if (idleSprite != null && spriteRenderer != null)
        {
            spriteRenderer.sprite = idleSprite;
        }

        // Shots are at least windupTime + attackCooldown apart, which is 0.5 + 2 = 2.5 seconds by
        // default.
        canAttack = false;
        attackTimer = attackCooldown;
        isAttackWindup = false;

        // This uses the distance from the latest Update to choose the state after the shot.
        if (distanceToPlayer < retreatDistance)
        {
            currentState = EnemyState.Retreat;
        }
        else if (distanceToPlayer > attackRange)
        {
            currentState = EnemyState.Chase;
        }
    }

    void ShootProjectile()
    {
        if (projectilePrefab == null || player == null)
            return;

        GameObject projectile = Instantiate(projectilePrefab, firePoint.position, Quaternion.identity);

        // This overrides whatever scale the prefab had.
        projectile.transform.localScale = new Vector3(4f, 4f, 1f);

        Vector2 direction = (player.position - firePoint.position).normalized;

        Rigidbody2D projectileRb = projectile.GetComponent<Rigidbody2D>();
        if (projectileRb != null)
        {
            // The projectile flies at projectileSpeed units per second toward the aim point. It is
            // rotated only when it has a Rigidbody2D.
            projectileRb.linearVelocity = direction * projectileSpeed;

            // This is the angle from the +x axis. A direction of (0,1) gives 90°, so the
            // projectile points up.
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            projectile.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        }

        Projectile projectileScript = projectile.GetComponent<Projectile>();
        if (projectileScript != null)
        {
            // Passes this enemy's damage and object to the projectile's own script.
            projectileScript.SetDamage(attackDamage);
            projectileScript.SetOwner(gameObject);
        }

        if (shootSound != null)
        {
            shootSound.Play();
        }

        Debug.Log("Дальний противник выстрелил!");
    }

    void MoveTowardsTarget(Vector3 target)
    {
        // The timer advances only while moving, so the axis is re-picked every switchCooldown
        // seconds of movement.
        switchTimer += Time.deltaTime;

        Vector3 directionToTarget = target - transform.position;

        if (switchTimer >= switchCooldown)
        {
            // The axis follows the larger offset component. Between re-picks the axis is kept,
            // even if the target now lies mostly along the other axis.
            isMovingHorizontal = Mathf.Abs(directionToTarget.x) > Mathf.Abs(directionToTarget.y);
            switchTimer = 0f;
        }

        Vector3 movement = Vector3.zero;

        if (isMovingHorizontal)
        {
            // Mathf.Sign returns 1 for zero, so a zero offset still steps in the positive
            // direction. At speed 2 and 60 fps, each step is about 0.033 units.
            movement.x = Mathf.Sign(directionToTarget.x) * speed * Time.deltaTime;
        }
        else
        {
            movement.y = Mathf.Sign(directionToTarget.y) * speed * Time.deltaTime;
        }

        TryMove(movement);
    }

    void TryMove(Vector3 movement)
    {
        Vector3 originalPosition = transform.position;

        // The enemy moves first and checks overlaps afterwards, undoing the move if it is blocked.
        transform.Translate(movement);

        Collider2D physicsCollider = GetComponent<Collider2D>();
        if (physicsCollider != null)
        {
            // At most ten overlapping colliders are examined.
            Collider2D[] hits = new Collider2D[10];
            ContactFilter2D filter = new ContactFilter2D();
            // NoFilter counts all layers and trigger colliders.
            filter.NoFilter();

            int hitCount = physicsCollider.Overlap(filter, hits);

            for (int i = 0; i < hitCount; i++)
            {
                if (hits[i] != null && hits[i].gameObject != this.gameObject)
                {
                    if (hits[i].CompareTag("Player") || hits[i].CompareTag("Wall"))
                    {
                        transform.position = originalPosition;

                        // Switching axes lets the next frame try the other direction to slide
                        // around the obstacle.
                        isMovingHorizontal = !isMovingHorizontal;
                        
                        if (hits[i].CompareTag("Wall") && currentState == EnemyState.Patrol)
                        {
                            // When a wall blocks the enemy during patrol, it gives up on the
                            // current point and moves on to the next one.
                            SetNextPatrolPoint();
                        }
                        
                        return;
                    }
                }
            }
        }
    }

    void Die()
    {
        // Guards against repeated calls running the death sequence twice.
        if (isDead) return;

        isDead = true;
        Debug.Log("Дальний противник убит!");

        // This stops any windup or damage flash before the fade begins.
        StopAllCoroutines();

        if (spriteRenderer != null)
        {
            StartCoroutine(DeathEffect());
        }

        Collider2D col = GetComponent<Collider2D>();
        if (col != null)
        {
            col.enabled = false;
        }

        // The two-second delay matches the length of the fade in DeathEffect.
        Destroy(gameObject, 2f);
        // Disabling the component stops Update, but coroutines already started on it keep running,
        // so the fade still completes.
        this.enabled = false;
    }

    IEnumerator DeathEffect()
    {
        if (deathSound != null)
            deathSound.Play();

        float timer = 2f;
        while (timer > 0)
        {
            if (spriteRenderer != null)
            {
                Color color = spriteRenderer.color;
                // Alpha falls linearly with the timer. At timer 1 it is 0.5.
                color.a = timer / 2f;
                spriteRenderer.color = color;
            }
            timer -= Time.deltaTime;
            yield return null;
        }
    }

    public void TakeDamage(int damage)
    {
        if (isDead)
            return;
            
        // HP is not clamped, and Die is left to the next Update.
        HP -= damage;
        Debug.Log($"Дальний противник получил {damage} урона. Осталось HP: {HP}");

        if (spriteRenderer != null)
        {
            StartCoroutine(DamageEffect());
        }

        // A hit taken while undetected forces Chase and latches detection, without playing the
        // detection sound.
        if (!isDead && player != null && !playerDetected)
        {
            playerDetected = true;
            currentState = EnemyState.Chase;
        }
    }

    IEnumerator DamageEffect()
    {
        if (spriteRenderer != null)
        {
            // The sprite flashes red for 0.1 s. The colour is then restored once, and again after
            // another 0.05 s unless the enemy has died.
            spriteRenderer.color = Color.red;
            yield return new WaitForSeconds(0.1f);
            spriteRenderer.color = originalColor;

            yield return new WaitForSeconds(0.05f);
            if (spriteRenderer != null && !isDead)
            {
                spriteRenderer.color = originalColor;
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        if (!isDead)
        {
            // Editor-only: draws a ring for each radius, plus lines linking consecutive patrol
            // points. No line is drawn from the last point back to the first.
            Gizmos.color = new Color(0, 1, 0, 0.1f);
            Gizmos.DrawWireSphere(transform.position, detectionRange);

            Gizmos.color = new Color(1, 1, 0, 0.2f);
            Gizmos.DrawWireSphere(transform.position, attackRange);

            Gizmos.color = new Color(1, 0, 0, 0.2f);
            Gizmos.DrawWireSphere(transform.position, retreatDistance);

            Gizmos.color = new Color(0, 0, 1, 0.1f);
            Gizmos.DrawWireSphere(transform.position, maxChaseDistance);

            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(transform.position, stoppingDistance);

            if (patrolPoints != null)
            {
                Gizmos.color = Color.blue;
                for (int i = 0; i < patrolPoints.Length; i++)
                {
                    if (patrolPoints[i] != null)
                    {
                        Gizmos.DrawWireSphere(patrolPoints[i].position, 0.3f);
                        if (i < patrolPoints.Length - 1 && patrolPoints[i + 1] != null)
                        {
                            Gizmos.DrawLine(patrolPoints[i].position, patrolPoints[i + 1].position);
                        }
                    }
                }
            }
        }
    }
}
