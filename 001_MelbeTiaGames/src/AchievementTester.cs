/*
 * Debug component for testing achievements. Each frame, once the primary player has a user with
 * achievements, joystick button 1 raises keysPressed by one and button 2 awards
 * keyPressedAchievement. The R key resets all achievements and L logs them.
 */
using UnityEngine;

public class AchievementTester : MonoBehaviour
{
    public UserAchievement keyPressedAchievement;
    public UserStat keysPressed;

    private void Update()
    {
        // The null-conditional gives null when there is no primary player, so every input check
        // below is skipped until one exists.
        var userAchievements = Player.Primary?.User.Achievements;

        if (userAchievements != null)
        {
            if (Player.Primary.Input.controllers.Joysticks[0].GetButtonDown(1))
            {
                userAchievements.IncrementStat(this.keysPressed, 1);
            }

            if (Player.Primary.Input.controllers.Joysticks[0].GetButtonDown(2))
            {
                userAchievements.Award(this.keyPressedAchievement);
            }

            if (Input.GetKeyDown(KeyCode.R))
            {
                userAchievements.ResetAll();
            }

            if (Input.GetKeyDown(KeyCode.L))
            {
                userAchievements.LogAll();
            }
        }
    }
}
