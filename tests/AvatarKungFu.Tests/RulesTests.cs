using System;
using System.Collections.Generic;
using System.Linq;
using AvatarKungFu;
using AvatarKungFu.Games.GameObjects;
using EvSharedStruct;
using Microsoft.Xna.Framework;
using Xunit;

namespace AvatarGames.Tests
{
    /// <summary>
    /// The fight's rules through its classes (BaseGame, Hero, SpawnManager), in a running fight.
    /// </summary>
    [Collection("KungFu")]
    public class RulesTests
    {
        KungFuFixture m_fixture;

        public RulesTests(KungFuFixture a_fixture)
        {
            m_fixture = a_fixture;
        }

        /// <summary>
        /// A blow through the hero's body, a_damages strong.
        /// </summary>
        static void HitHero(BaseGame a_fight, float a_damages)
        {
            Vector3 l_hero = a_fight.HeroPosition + Vector3.Up;
            a_fight.NPCAttack(l_hero + Vector3.Forward, l_hero + Vector3.Backward, BaseGame.StrokeType.HIGH_PUNCH, a_damages, Vector3.Zero);
        }

        [Fact]
        public void JumpHitsRaiseTheMultiplierGroundHitsUseItAndBeingHitResetsIt()
        {
            m_fixture.Run(Script(), 90);

            IEnumerable<object> Script()
            {
                foreach (object l_frame in m_fixture.EnterFight())
                {
                    yield return l_frame;
                }
                BaseGame l_fight = m_fixture.Fight;
                Hero l_hero = l_fight.Hero;
                HitHero(l_fight, 1);
                Assert.Equal(1, l_hero.Multiplicator);
                l_fight.Score = 0;

                // Score = damages x 10 x multiplier.
                l_hero.AddScoreOnHit(BaseGame.StrokeType.HIGH_PUNCH, 30);
                Assert.Equal(300, l_fight.Score);
                l_hero.AddScoreOnHit(BaseGame.StrokeType.JUMP_KICK, 40);
                Assert.Equal(2, l_hero.Multiplicator);
                Assert.Equal(300 + 800, l_fight.Score);
                l_hero.AddScoreOnHit(BaseGame.StrokeType.JUMP_PUNCH, 60);
                Assert.Equal(3, l_hero.Multiplicator);
                Assert.Equal(1100 + 1800, l_fight.Score);
                l_hero.AddScoreOnHit(BaseGame.StrokeType.CROUCH_KICK, 11);
                Assert.Equal(3, l_hero.Multiplicator);
                Assert.Equal(2900 + 330, l_fight.Score);

                // A blow taken sets the multiplier back to 1.
                HitHero(l_fight, 1);
                Assert.Equal(1, l_hero.Multiplicator);
                l_hero.AddScoreOnHit(BaseGame.StrokeType.HIGH_KICK, 20);
                Assert.Equal(3230 + 200, l_fight.Score);
            }
        }

        [Fact]
        public void NPCsAheadBlockTheHeroHazardsDoNotAndTheBossComesNearTheEnd()
        {
            m_fixture.Run(Script(), 90);

            IEnumerable<object> Script()
            {
                foreach (object l_frame in m_fixture.EnterFight())
                {
                    yield return l_frame;
                }
                BaseGame l_fight = m_fixture.Fight;
                SpawnManager l_spawns = l_fight.SpawnManager;
                Hero l_hero = l_fight.Hero;
                // Unhurt by the NPCs spawned here; at the end (Run's finally) the level starts again.
                l_hero.Life = 1000000;
                m_fixture.Finally = () =>
                {
                    l_hero.StateInitial(new GameTime());
                    l_fight.StateInitial(new GameTime());
                };

                // No wave, nobody left: the dead go out of sight once their fall has played.
                l_spawns.Enable = false;
                l_spawns.KillEveryBody();
                l_fight.KillAllProjectiles();
                foreach (object l_frame in KungFuFixture.Frames(150))
                {
                    yield return l_frame;
                }

                // The hero faces the level's way (-Z) in the middle of the level.
                l_hero.Position = new Vector3(0, 0, 20);
                l_hero.Yaw = 0;
                Assert.True(l_fight.HeroDirection < 0);
                Assert.True(l_fight.CanPlayerGoForward());

                // A fighter just ahead blocks the way.
                NPCBase l_npc = l_spawns.SpawnNPC(new Vector3(0, 0, 19.5f), SpwanConfigSettings.NPCType.BASE);
                Assert.NotNull(l_npc);
                foreach (object l_frame in KungFuFixture.Frames(2))
                {
                    yield return l_frame;
                }
                Assert.False(l_npc.IsDead);
                Assert.False(l_fight.CanPlayerGoForward());

                // Turned round, the hero can walk away from him.
                l_hero.Yaw = 180;
                Assert.True(l_fight.CanPlayerGoForward());
                l_hero.Yaw = 0;

                // Gone, the way is free; a pipe in the way does not block it.
                l_spawns.KillEveryBody();
                foreach (object l_frame in KungFuFixture.Frames(150))
                {
                    yield return l_frame;
                }
                l_hero.Position = new Vector3(0, 0, 20);
                l_hero.Yaw = 0;
                Assert.True(l_fight.CanPlayerGoForward());
                NPCBase l_pipe = l_spawns.SpawnNPC(new Vector3(0, 0, 19.5f), SpwanConfigSettings.NPCType.PIPE);
                Assert.NotNull(l_pipe);
                foreach (object l_frame in KungFuFixture.Frames(2))
                {
                    yield return l_frame;
                }
                Assert.True(l_fight.CanPlayerGoForward());

                // Behind the level's start, the hero cannot go back.
                l_hero.Position = l_fight.StartLevelPosition + new Vector3(0, 0, 0.5f);
                l_hero.Yaw = 180;
                Assert.False(l_fight.CanPlayerGoForward());

                // The level's boss (level n: Bat, Boomerang, Bully, Geek, BigBoss by n % 5) comes at
                // the end of the level when the hero is within 8 m of it, not before.
                l_spawns.KillEveryBody();
                foreach (object l_frame in KungFuFixture.Frames(150))
                {
                    yield return l_frame;
                }
                int[] l_boss_pool_index = { 36, 37, 38, 40, 39 };
                var l_boss = l_spawns.GetNPCAvatarForCinematic(l_boss_pool_index[l_fight.CurrentLevel % 5]);
                l_hero.Yaw = 0;
                l_hero.Position = new Vector3(0, 0, 20);
                l_spawns.Enable = true;
                foreach (object l_frame in KungFuFixture.Frames(5))
                {
                    l_hero.Position = new Vector3(0, 0, 20);
                    yield return l_frame;
                }
                Assert.False(l_boss.Visible);
                foreach (object l_frame in KungFuFixture.Frames(5))
                {
                    l_hero.Position = new Vector3(0, 0, 6);
                    yield return l_frame;
                }
                Assert.True(l_boss.Visible);
                Assert.InRange(l_boss.Position.Z, l_fight.EndLevelPosition.Z - 0.5f, l_fight.EndLevelPosition.Z + 0.5f);
            }
        }

        [Fact]
        public void AHitTakingLifeToExactlyZeroKills()
        {
            m_fixture.Run(Script(), 60);

            IEnumerable<object> Script()
            {
                foreach (object l_frame in m_fixture.EnterFight())
                {
                    yield return l_frame;
                }
                BaseGame l_fight = m_fixture.Fight;
                SpawnManager l_spawns = l_fight.SpawnManager;
                Hero l_hero = l_fight.Hero;
                m_fixture.Finally = () =>
                {
                    l_hero.StateInitial(new GameTime());
                    l_fight.StateInitial(new GameTime());
                };
                l_spawns.Enable = false;
                l_spawns.KillEveryBody();
                foreach (object l_frame in KungFuFixture.Frames(150))
                {
                    yield return l_frame;
                }

                // A fighter (life 1) struck for 1 dies.
                NPCBase l_npc = l_spawns.SpawnNPC(l_fight.HeroPosition + new Vector3(0, 0, -3), SpwanConfigSettings.NPCType.BASE);
                foreach (object l_frame in KungFuFixture.Frames(2))
                {
                    yield return l_frame;
                }
                Assert.False(l_npc.IsDead);
                Vector3 l_body = l_npc.Position + Vector3.Up;
                Assert.True(l_fight.PlayerStrike(l_body + Vector3.Forward, l_body + Vector3.Backward, BaseGame.StrokeType.HIGH_PUNCH, 1));
                foreach (object l_frame in KungFuFixture.Frames(2))
                {
                    yield return l_frame;
                }
                Assert.True(l_npc.IsDead);

                // The hero, 10 life left, hit for 10: the KO plays and a credit goes.
                int l_credits = l_fight.CreditsCount;
                l_hero.Life = 10;
                HitHero(l_fight, 10);
                Assert.Equal(0, l_hero.Life);
                foreach (object l_frame in m_fixture.WaitUntil(() => l_fight.CreditsCount == l_credits - 1, 10, "a credit to go"))
                {
                    yield return l_frame;
                }
            }
        }
    }
}
