/*
 * Upsell screen for trial mode: it draws the upsell background with navigation prompts, opens the
 * purchase flow on select, X or Y, asks for quit confirmation on cancel, and closes once the game
 * is no longer a trial.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Calvovio.EvHelpers;

namespace Calvovio.EvGameState.EvGameScreens
{
    public class EvUpsaleScreen : EvBackgroundScreen
    {
        public EvUpsaleScreen() : base("Upsellscreen")
        {
        }


        public override void UpdateInput(EvGameScreenInputState an_input_state)
        {
            if (an_input_state.MenuSelect || an_input_state.XButtonJustPressed || an_input_state.YButtonJustPressed)
            {
                OnBuyGame(this, null);
            }
            if (an_input_state.MenuCancel)
                OnQuitGameConfirmationMsg(this, null);
        }

        public override void Draw(GameTime a_game_time)
        {
            DrawNavigationButtons(false);
            base.Draw(a_game_time);
        }

        public override void Update(GameTime a_game_time, bool an_other_screen_has_focus, bool a_covered_by_another_screen)
        {
            base.Update(a_game_time, an_other_screen_has_focus, a_covered_by_another_screen);

            // Checked each update; with the one-second off-transition inherited from the
            // background screen, it fades out rather than vanishing.
            if (Guide.IsTrialMode == false)
            {
                // Exits the screen when the user unlocks game.
                ExitScreen();
            }
        }

    }
}
