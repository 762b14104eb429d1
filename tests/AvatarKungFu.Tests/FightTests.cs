using System;
using System.Collections.Generic;
using System.Linq;
using AvatarKungFu;
using AvatarKungFu.Games.GameObjects;
using EvSharedStruct;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarGames.Tests
{
    /// <summary>
    /// AvatarKungFu driven from its splash screen into a fight with the virtual pad.
    /// </summary>
    [Collection("KungFu")]
    public class FightTests
    {
        KungFuFixture m_fixture;

        public FightTests(KungFuFixture a_fixture)
        {
            m_fixture = a_fixture;
        }

        [Fact]
        public void APunchOnASpawnedNPCScoresAndADeathTakesACredit()
        {
            m_fixture.Run(Script(), 120);

            IEnumerable<object> Script()
            {
                foreach (object l_frame in m_fixture.EnterFight())
                {
                    yield return l_frame;
                }
                BaseGame l_fight = m_fixture.Fight;
                int l_score = l_fight.Score;

                // X punches; the level's waves bring NPCs to the hero, who faces the nearest one.
                DateTime l_end = DateTime.Now.AddSeconds(40);
                while (l_fight.Score == l_score)
                {
                    Assert.True(DateTime.Now < l_end, "no punch landed");
                    foreach (object l_frame in m_fixture.Tap(Buttons.X).Concat(KungFuFixture.Frames(20)))
                    {
                        yield return l_frame;
                    }
                }
                Assert.True(l_fight.Score > l_score);

                // A heavy blow through the hero's body kills him: the KO plays, a credit goes and
                // the level starts again.
                int l_credits = l_fight.CreditsCount;
                Vector3 l_hero = l_fight.HeroPosition + Vector3.Up;
                l_fight.NPCAttack(l_hero + Vector3.Forward, l_hero + Vector3.Backward, BaseGame.StrokeType.HIGH_PUNCH, 5000, Vector3.Zero);
                foreach (object l_frame in m_fixture.WaitUntil(() => l_fight.CreditsCount == l_credits - 1, 10, "a credit to go"))
                {
                    yield return l_frame;
                }
                Assert.False(l_fight.IsGameOver);
                Assert.False(l_fight.SpawnManager.Enable);
                foreach (object l_frame in m_fixture.WaitUntil(() => l_fight.SpawnManager.Enable, 20, "the level to start again"))
                {
                    yield return l_frame;
                }
            }
        }

        [Fact]
        public void Level0IsPlayedWithThePadThroughTheBatIntoLevel1()
        {
            m_fixture.Run(Script(), 150);

            IEnumerable<object> Script()
            {
                foreach (object l_frame in m_fixture.EnterFight())
                {
                    yield return l_frame;
                }
                BaseGame l_fight = m_fixture.Fight;
                Assert.Equal(0, l_fight.CurrentLevel);
                VirtualPad l_pad = m_fixture.Pad;

                // To the end of the level, where the bat comes to meet the hero.
                NPCBase l_bat = null;
                foreach (object l_frame in WalkUntil(l_fight, () => (l_bat = (NPCBase)KungFuFixture.Field(l_fight.SpawnManager, "m_boss")) != null
                    && l_fight.HeroPosition.Z - l_bat.Position.Z < 1.5f, "the bat"))
                {
                    yield return l_frame;
                }

                // As a player sees the bat: swung low, jump over it; else stay crouched, under a high
                // swing, and punch from the crouch (X pressed and let go as fast as the game reads it).
                int l_credits = l_fight.CreditsCount;
                DateTime l_end = DateTime.Now.AddSeconds(90);
                while (!l_bat.IsDead)
                {
                    Assert.True(DateTime.Now < l_end, "the bat still stands");
                    bool l_low = l_bat.Avatar.GetBonePosition(AvatarBone.BackLower).Y < 0.6f;
                    bool l_crouched = l_fight.Hero.Avatar.GetBonePosition(AvatarBone.BackLower).Y < 0.5f;
                    l_pad.Set(Buttons.DPadDown, !l_low);
                    l_pad.Set(Buttons.DPadUp, l_low);
                    l_pad.Set(Buttons.X, l_crouched && !l_low && !GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.X));
                    yield return null;
                }
                l_pad.Set(Buttons.DPadDown, false);
                l_pad.Set(Buttons.DPadUp, false);
                Assert.Equal(l_credits, l_fight.CreditsCount);

                // The fighters left at the end cannot take the hero back to the level's start.
                l_fight.Hero.Life = 1000000;
                // Past the end, level 1 starts with its own spawn data (its boss is the boomerang).
                foreach (object l_frame in WalkUntil(l_fight, () => l_fight.CurrentLevel == 1, "level 1"))
                {
                    yield return l_frame;
                }
                SpwanConfigSettings l_config = (SpwanConfigSettings)KungFuFixture.Field(l_fight.SpawnManager, "m_spawn_config");
                Assert.Equal(SpwanConfigSettings.NPCType.BOOMERANG, l_config.m_boss_type);
                foreach (object l_frame in m_fixture.WaitUntil(() => l_fight.SpawnManager.Enable, 20, "level 1 to start"))
                {
                    yield return l_frame;
                }
            }
        }

        /// <summary>
        /// Right held (the hero walks towards -Z) until a_done, X pressed and let go in turn while
        /// someone stands in the way.
        /// </summary>
        IEnumerable<object> WalkUntil(BaseGame a_fight, Func<bool> a_done, string a_what)
        {
            m_fixture.Pad.Set(Buttons.DPadRight, true);
            foreach (object l_frame in m_fixture.WaitUntil(a_done, 40, a_what))
            {
                m_fixture.Pad.Set(Buttons.X, !a_fight.CanPlayerGoForward() && !GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.X));
                yield return l_frame;
            }
            m_fixture.Pad.Set(Buttons.DPadRight, false);
            m_fixture.Pad.Set(Buttons.X, false);
        }
    }
}
