using UnityEngine;

/// <summary>
/// A shot fired by RangedEnemyAI: it passes by its owner, hands its damage to a RangedEnemyAI it
/// hits, and is destroyed by whatever else it touches.
/// </summary>
public class Projectile : MonoBehaviour
{
    private int damage;
    private GameObject owner;

    public void SetDamage(int damage)
    {
        this.damage = damage;
    }

    public void SetOwner(GameObject owner)
    {
        this.owner = owner;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject == owner)
            return;

        RangedEnemyAI enemy = collision.GetComponent<RangedEnemyAI>();
        if (enemy != null)
        {
            enemy.TakeDamage(damage);
        }

        Destroy(gameObject);
    }
}
