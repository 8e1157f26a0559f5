/*
 * Tests for the eclipse unlockables the plugin adds above the game's own levels. They cover how
 * these are stored in the profile's achievementsList and restored on login, and the
 * set_eclipse_level console command. The survivor and local-user lists are static, so the command
 * test restores them in a finally block.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace EclipseExtended.Tests
{
    public class UnlockableTests : GameTest
    {
        /// <summary>
        /// xUnit creates a new test class instance for each test, so every test starts with a fresh
        /// profile.
        /// </summary>
        readonly UserProfile profile = new UserProfile { name = "player" };

        /// <summary>A survivor whose eclipse unlockables the game makes, as it does for each, from level 2 to 9.</summary>
        static SurvivorDef Survivor(string name)
        {
            var survivor = ScriptableObject.CreateInstance<SurvivorDef>();
            survivor.cachedName = name;
            RoR2Content.CreateEclipseUnlockablesForSurvivor(survivor, EclipseRun.minUnlockableEclipseLevel, 9);
            return survivor;
        }

        static UnlockableDef Unlockable(string survivor, int n) => UnlockableCatalog.GetUnlockableDef($"Eclipse.{survivor}.{n}");

        [Fact]
        public void J6_UnlockablesReachEclipse17AndThePluginsAreKeptInTheProfile()
        {
            SurvivorDef commando = ScriptableObject.CreateInstance<SurvivorDef>();
            commando.cachedName = "Commando";
            UnlockableDef[] made = RoR2Content.CreateEclipseUnlockablesForSurvivor(commando, EclipseRun.minUnlockableEclipseLevel, 9);
            Assert.Equal(Enumerable.Range(2, 16).Select(n => $"Eclipse.Commando.{n}"), made.Select(u => u.cachedName));

            // Granting a plugin level such as 12 records its name in achievementsList and asks for
            // a save.
            profile.GrantUnlockable(Unlockable("Commando", 12));
            Assert.Contains("Eclipse.Commando.12", profile.achievementsList);
            Assert.True(profile.saveRequested);

            // Revoking removes both the unlockable and its achievementsList entry.
            profile.RevokeUnlockable(Unlockable("Commando", 12));
            Assert.False(profile.HasUnlockable(Unlockable("Commando", 12)));
            Assert.DoesNotContain("Eclipse.Commando.12", profile.achievementsList);
        }

        [Fact]
        public void J6_OnlyThePluginsLevelsAreKeptAndOnlyAFreshLoginRestoresThem()
        {
            Survivor("Commando");
            // Level 5 is in the game's own range, so nothing is recorded and no save is requested.
            profile.GrantUnlockable(Unlockable("Commando", 5));
            Assert.Empty(profile.achievementsList);
            Assert.False(profile.saveRequested);

            profile.achievementsList.Add("Eclipse.Commando.13");
            profile.loggedIn = true;
            // A stored name is not restored while the profile is already logged in.
            profile.OnLogin();
            Assert.False(profile.HasUnlockable(Unlockable("Commando", 13)));

            profile.loggedIn = false;
            profile.OnLogin();
            // After a login from the logged-out state, the stored level 13 is granted.
            Assert.True(profile.HasUnlockable(Unlockable("Commando", 13)));
        }

        [Fact]
        public void J7_SetEclipseLevelGrantsUpToTheLevelAndRevokesTheRest()
        {
            SurvivorCatalog.survivorDefs = new[] { Survivor("Commando"), Survivor("Huntress") };
            LocalUserManager.localUsersList.Add(new LocalUser { userProfile = profile });
            try
            {
                profile.GrantUnlockable(Unlockable("Commando", 9));
                profile.GrantUnlockable(Unlockable("Huntress", 6));

                // A partial, lowercase name matches Commando. Level 3 leaves only unlockables 2 to
                // 4 and revokes the granted 9, while Huntress keeps just her 6.
                Console.SubmitCmd("set_eclipse_level comm 3");
                for (int n = 2; n <= 17; n++)
                {
                    Assert.Equal(n <= 4, profile.HasUnlockable(Unlockable("Commando", n)));
                    Assert.Equal(n == 6, profile.HasUnlockable(Unlockable("Huntress", n)));
                }

                // A level above the top grants every unlockable from 2 to 17.
                Console.SubmitCmd("set_eclipse_level COMMANDO 40");
                Assert.All(Enumerable.Range(2, 16), n => Assert.True(profile.HasUnlockable(Unlockable("Commando", n))));

                Run run = StartRun(Eclipse(9));
                Console.SubmitCmd("set_eclipse_level nobody 3");
                // Issued during a run, even with an unknown name, the command leaves the run's
                // game-over ending set to MainEnding.
                Assert.Same(RoR2Content.GameEndings.MainEnding, run.gameOverEnding);
            }
            finally
            {
                SurvivorCatalog.survivorDefs = new SurvivorDef[0];
                LocalUserManager.localUsersList.Clear();
            }
        }
    }
}
