/*
 * Scene tests for RangedEnemyAI and Projectile. Each test places a player, enemies, and sometimes
 * a wall or a hand-made shot, then advances time with Run and checks HP, position, sprite and
 * whether objects are still in Engine.Scene. Together they pin down shots passing their owner,
 * patrol waits, wind-up and cooldown timing, the hit flash and death fade, retreat, chase limits
 * and wall blocking.
 */
using System;
using UnityEngine;
using Xunit;

public class EnemyTests : SceneTests
{
    [Fact]
    public void AProjectilePassesByItsOwnerAndDamagesTheEnemyItHits()
    {
        Player(0, 50);
        RangedEnemyAI owner = Enemy(Vector3.zero);
        RangedEnemyAI target = Enemy(new Vector3(3, 0));
        // The shot travels at 8 units per second, so in the 0.5 s below it covers 4 units. That
        // passes the target at x = 3 after starting inside its owner at the origin.
        GameObject shot = UnityEngine.Object.Instantiate(Shot(), Vector3.zero, Quaternion.identity);
        shot.GetComponent<Rigidbody2D>().linearVelocity = new Vector2(8, 0);
        shot.GetComponent<Projectile>().SetDamage(1);
        shot.GetComponent<Projectile>().SetOwner(owner.gameObject);

        Run(0.5f);
        // The owner stays at 2 HP, so a shot ignores the object set as its owner. The target drops
        // from 2 to 1.
        Assert.Equal(2, owner.HP);
        Assert.Equal(1, target.HP);
        Assert.DoesNotContain(shot, Engine.Scene);
    }

    [Fact]
    public void ItPatrolsToItsNextPointAndWaitsThere()
    {
        Player(50, 50);
        RangedEnemyAI enemy = Enemy(Vector3.zero, Vector3.zero, new Vector3(0, 3));
        Vector2 point = new Vector2(0, 3);
        // The loop is capped at 250 steps of 0.02 s, or 5 s, so a stuck enemy fails the assert
        // below instead of looping forever.
        for (int i = 0; i < 250 && Vector2.Distance(enemy.transform.position, point) > 0.2f; i++)
        {
            Run(0.02f);
        }
        Vector3 reached = enemy.transform.position;
        Assert.True(Vector2.Distance(reached, point) <= 0.2f);

        // Over 0.9 s the enemy must not move at all. After another second it must be heading down
        // toward the point at the origin.
        Run(0.9f);
        Assert.Equal(reached, enemy.transform.position);
        Run(1f);
        Assert.True(enemy.transform.position.y < reached.y);
    }

    [Fact]
    public void InRangeItWindsUpShootsTowardThePlayerAndWaitsOutItsCooldown()
    {
        Player();
        RangedEnemyAI enemy = Enemy(new Vector3(5, 0));
        RangedEnemyAI victim = Enemy(new Vector3(2.5f, 0));
        // Only the victim's AI is disabled, so it can still be hit but never shoots or moves.
        victim.enabled = false;

        Run(0.4f);
        Assert.Empty(Shots());
        Assert.Equal("attack", enemy.GetComponent<SpriteRenderer>().sprite.name);
        // Seven more steps bring the total to 0.54 s. By then exactly one shot exists, flying at 8
        // units per second straight toward the player at x = 0.
        Run(0.14f);
        Vector2 velocity = Assert.Single(Shots()).GetComponent<Rigidbody2D>().linearVelocity;
        Assert.Equal(-8, velocity.x, 3);
        Assert.Equal(0, velocity.y, 3);

        // In 0.3 s the shot covers 2.4 units from x = 5, which is enough to reach the victim's box
        // around x = 2.5.
        Run(0.3f);
        Assert.Equal(2, enemy.HP);
        Assert.Equal(1, victim.HP);
        // No second hit lands during the next 2 s, but one does within the following 0.5 s. That
        // bounds the cooldown.
        Run(2f);
        Assert.Equal(1, victim.HP);
        Run(0.5f);
        Assert.Equal(0, victim.HP);
    }

    [Fact]
    public void DamageFlashesRedAndAtZeroHpItFadesAndIsGoneAfterTwoSeconds()
    {
        Player();
        RangedEnemyAI enemy = Enemy(new Vector3(30, 0));
        SpriteRenderer sprite = enemy.GetComponent<SpriteRenderer>();
        Run(0.02f);
        enemy.TakeDamage(1);
        Assert.Equal(1, enemy.HP);
        Assert.Equal(Color.red, sprite.color);
        Run(0.2f);
        // The green channel back at 1 shows the red flash has ended within 0.2 s.
        Assert.Equal(1, sprite.color.g);

        enemy.TakeDamage(1);
        Run(0.02f);
        Assert.False(enemy.GetComponent<Collider2D>().enabled);
        Run(1f);
        // Alpha near 0.5 one second after death shows a roughly linear fade.
        Assert.InRange(sprite.color.a, 0.4f, 0.6f);
        Run(1.1f);
        Assert.DoesNotContain(enemy.gameObject, Engine.Scene);
    }

    [Fact]
    public void ItBacksAwayFromAPlayerInsideRetreatDistance()
    {
        Player();
        RangedEnemyAI enemy = Enemy(new Vector3(2, 0));
        Run(0.3f);
        // The enemy starts 2 units from the player and must move more than 0.4 units away in 0.3
        // s.
        Assert.True(enemy.transform.position.x > 2.4f);
    }

    [Fact]
    public void ItGivesUpTheChaseBeyondMaxChaseDistance()
    {
        Player();
        RangedEnemyAI enemy = Enemy(new Vector3(6.5f, 0), new Vector3(6.5f, 0));
        Engine.Hold(KeyCode.LeftArrow);
        Run(5f);
        // The enemy's only patrol point is its start. Ending within 0.25 of it after 5 s means it
        // returned there instead of following the moving player.
        Assert.True(Vector2.Distance(enemy.transform.position, new Vector2(6.5f, 0)) < 0.25f);
    }

    [Fact]
    public void AWallStopsItsMove()
    {
        Player(0, 50);
        GameObject wall = new GameObject("Wall") { tag = "Wall" };
        wall.transform.position = new Vector3(5, 0);
        wall.AddComponent<BoxCollider2D>().size = new Vector2(1, 3);
        RangedEnemyAI enemy = Enemy(new Vector3(8, 0), new Vector3(8, 0), Vector3.zero);
        float nearest = 8;
        for (int i = 0; i < 150; i++)
        {
            Run(0.02f);
            nearest = Math.Min(nearest, enemy.transform.position.x);
        }
        // The wall's right face is at x = 5.5. The enemy's centre must never get closer than x =
        // 5.9 while heading for the point at x = 0.
        Assert.True(nearest > 5.9f);
    }
}
