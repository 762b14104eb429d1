using System;
using System.Collections.Generic;
using System.Linq;
using Calvovio;
using Calvovio.EvGameEntity.EvAvatar;
using Calvovio.EvGameState;
using Calvovio.EvGraphics;
using Calvovio.EvGameState.EvGameScreens;
using Calvovio.EvUnitTest;
using EvSharedStruct;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarGames.Tests
{
    /// <summary>
    /// The engine run in EvTestGame: the splash, the global resources and a roulette menu driven
    /// with the virtual pad; an avatar playing a placeholder custom animation and a preset.
    /// </summary>
    [Collection("Engine")]
    public class EngineTests
    {
        EngineFixture m_fixture;

        public EngineTests(EngineFixture a_fixture)
        {
            m_fixture = a_fixture;
        }

        [Fact]
        public void StartOnTheSplashLoadsTheGlobalResourcesAndOpensThePendingMenuThatFollowsThePad()
        {
            m_fixture.Run(Script(), 60);

            IEnumerable<object> Script()
            {
                EvEngine l_engine = m_fixture.Engine;
                EvScreenManager l_screens = l_engine.ScreenManager;
                TestRouletteMenu l_menu = m_fixture.Menu;
                // Right after start, the splash is the only screen.
                Assert.IsType<EvSplashScreen>(l_screens.GetScreens().Single());

                // The splash loads the global resources by itself after a second, then waits for Start.
                foreach (object l_frame in EngineFixture.WaitFor(() => l_engine.GlobalResourceManager != null, "the global resources", 20))
                {
                    yield return l_frame;
                }
                Assert.NotNull(l_engine.GlobalResourceManager.BlankTexture);
                // These 30 more frames show the splash stays put without Start, even though the
                // resources are loaded.
                foreach (object l_frame in EngineFixture.Frames(30))
                {
                    yield return l_frame;
                }
                Assert.IsType<EvSplashScreen>(l_screens.GetScreens().Single());

                // The menu must be the only screen and fully Active, not still transitioning in,
                // before the pad drives it.
                foreach (object l_frame in m_fixture.Tap(Buttons.Start).Concat(
                    EngineFixture.WaitFor(() => l_screens.GetScreens().SequenceEqual(new EvGameScreen[] { l_menu }) && l_menu.ScreenState == EvScreenState.Active, "the menu", 20)))
                {
                    yield return l_frame;
                }
                Assert.Equal(0, l_menu.Current);

                // Down twice, up once, each step once the roulette's turn is over; the last entry stops it.
                int[] l_expected = { 1, 2, 2, 1 };
                Buttons[] l_buttons = { Buttons.DPadDown, Buttons.DPadDown, Buttons.DPadDown, Buttons.DPadUp };
                for (int i = 0; i < l_buttons.Length; i++)
                {
                    // The 30 frames let the roulette finish its turn. A tap during a turn could be
                    // lost or counted against the wrong entry.
                    foreach (object l_frame in m_fixture.Tap(l_buttons[i]).Concat(EngineFixture.Frames(30)))
                    {
                        yield return l_frame;
                    }
                    Assert.Equal(l_expected[i], l_menu.Current);
                }

                // The selection opens the next screen behind a loading screen.
                TestRouletteMenu l_next = new TestRouletteMenu(l_engine);
                // This must be set before A, since the selection reads it to know what to open.
                l_menu.m_next_screen = l_next;
                foreach (object l_frame in m_fixture.Tap(Buttons.A))
                {
                    yield return l_frame;
                }
                Assert.Equal(1, l_menu.m_selected_index);
                // The loading screen is present right after the tap, before the next menu becomes
                // active.
                Assert.Contains(l_screens.GetScreens(), a_screen => a_screen is EvLoadingScreen);
                foreach (object l_frame in EngineFixture.WaitFor(() => l_screens.GetScreens().SequenceEqual(new EvGameScreen[] { l_next }) && l_next.ScreenState == EvScreenState.Active, "the next menu", 20))
                {
                    yield return l_frame;
                }
            }
        }

        [Fact]
        public void ContentNamesWrittenWithBackslashesLoad()
        {
            m_fixture.Run(Script(), 20);

            IEnumerable<object> Script()
            {
                // The name uses backslashes as a path separator, which the content loader must
                // accept.
                EvTexture l_texture = new EvTexture("Buttons\\xboxControllerButtonA", m_fixture.Engine.ScreenManager);
                l_texture.Load(EvTestGame.TestGame.Content);
                Assert.NotNull(l_texture.XnaTexture);
                yield return null;
            }
        }

        [Fact]
        public void AnAvatarPlaysACustomAnimationByNameAndAPresetAndItsEndCallsBack()
        {
            m_fixture.Run(Script(), 60);

            IEnumerable<object> Script()
            {
                EvEngine l_engine = m_fixture.Engine;
                // The animation must be loaded into the engine before an avatar can play it by
                // name.
                l_engine.LoadAnimation("test_wave", EvTestGame.TestGame.Content);
                EvAvatar l_avatar = l_engine.CreateAvatar(PlayerIndex.One);
                l_avatar.Position = new Vector3(1, 0, 2);
                // One frame passes between creating the avatar and playing on it.
                yield return null;

                bool l_custom_ended = false;
                l_avatar.PlayAnimation("test_wave", false);
                // The callback is attached after PlayAnimation, so it goes on the animation just
                // started.
                l_avatar.SetCurrentAnimationCallback(() => l_custom_ended = true);
                Assert.Equal("test_wave", l_avatar.CurrentAnimationName);
                // 0.5 seconds is well within the 10-step wait below.
                Assert.Equal(TimeSpan.FromSeconds(0.5), l_avatar.CurrentAnimationLength);
                foreach (object l_frame in EngineFixture.WaitFor(() => l_custom_ended, "the end of the custom animation", 10))
                {
                    yield return l_frame;
                }

                // The bones at an event, asked for twice, are the same both times.
                Matrix[] l_first = null;
                Matrix[] l_second = null;
                l_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.ON_START_STRIKE_EVENT, ref l_first);
                // This is cloned so l_first holds the first call's values even if the next call
                // reuses the array.
                l_first = (Matrix[])l_first.Clone();
                l_avatar.GetWorldTransformsAtEvent(EvAnimationEventName.ON_START_STRIKE_EVENT, ref l_second);
                Assert.Equal(l_first, l_second);

                // A preset, blended in at another speed, and its end.
                bool l_preset_ended = false;
                // The preset blends in over 0.1 and plays at 4 times speed.
                l_avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.Wave, false, 0.1f, 4f);
                l_avatar.SetNextAnimationCallback(() => l_preset_ended = true);
                Assert.Equal(4f, l_avatar.CurrentAnimationSpeedFactor);
                foreach (object l_frame in EngineFixture.WaitFor(() => l_preset_ended, "the end of the preset", 10))
                {
                    yield return l_frame;
                }
                // A looping stand leaves the avatar in a steady state when the test ends.
                l_avatar.PlayAnimation(EvAvatarAnimationPlayer.EvAvatarGenderNeutralAnimationPreset.Stand0, true);
                yield return null;
            }
        }
    }
}
