using System;
using System.Collections.Generic;
using System.Linq;
using AvatarKungFu;
using Microsoft.Xna.Framework;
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
    }
}
