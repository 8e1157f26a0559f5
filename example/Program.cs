// The example: the mod loader's and the game's part around the plug-in, through the stand-ins in stubs/.
using System.Linq;
using EclipseExtended;
using RoR2;
using UnityEngine;
using Console = System.Console;

int level = args.Length > 0 && int.TryParse(args[0], out int given) ? given : 9;
if (level < 9 || level > 16)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <eclipse level, 9 to 16>");
    return 1;
}

// The mod loader creates the plug-in; its Awake runs.
new GameObject("BepInEx_Manager").AddComponent<Main>();

// The game's start-up, then its difficulty rule.
RoR2Application.StartUp();
foreach (RuleChoiceDef choice in RuleDef.FromDifficulty().choices.Where(c => c.difficultyIndex >= DifficultyIndex.Eclipse1).OrderBy(c => c.difficultyIndex))
    Console.WriteLine($"\n== {Language.GetString(choice.tooltipNameToken)}\n{Language.GetString(choice.tooltipBodyToken)}");

Run run = new GameObject("Run").AddComponent<Run>();
run.selectedDifficulty = (DifficultyIndex)(level + 2);
run.Start();
Console.WriteLine($"\nA run at Eclipse ({level}) started.");
Object.Destroy(run.gameObject);
Console.WriteLine("The run ended.");
return 0;
