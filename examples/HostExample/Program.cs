/*
 * Runs a console loop that prints a scoreboard snapshot from an SLGetFENVEREXInfo instance each
 * time a line arrives on standard input. Main calls InitService before any getter, shows the
 * net.tcp address stored in a registry value, and calls ReleaseService once input ends. Print
 * reads one timestamp and passes it to every getter that takes a time, so those values all refer
 * to the same instant. Indexed getters are called only inside loops bounded by the count read just
 * before them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using SLGetFENVEREXInfoNS;

namespace HostExample
{
    // Does the broadcast-graphics host's part: starts SLGetFENVEREXInfo and, for each line of standard input,
    // prints what a host reads through every ISLVHLSport* interface. End of input releases the service.
    internal static class Program
    {
        private static void Main()
        {
            SLGetFENVEREXInfo info = new SLGetFENVEREXInfo();
            info.InitService();
            // The using block disposes the key right after its single read, so the key is not held
            // open while the loop runs.
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey("Software\\PrivaDor-NSK\\SLGetFENVEREXInfo"))
            {
                Console.WriteLine($"Listening at net.tcp://{regKey.GetValue("NetTCP")}. Enter prints the scoreboard; end of input stops.");
            }

            // Pressing Enter yields an empty string, which still prints a snapshot; only end of
            // input returns null and leaves the loop.
            while (Console.ReadLine() != null)
            {
                Print(info);
            }

            // This runs only after the loop ends normally; an exception thrown from Print skips
            // it.
            info.ReleaseService();
        }

        private static void Print(SLGetFENVEREXInfo info)
        {
            // DateTime ticks count 100-nanosecond intervals in local time, and this single value
            // feeds every call below that takes a time.
            long now = DateTime.Now.Ticks;

            info.GetPlayTime(out uint period, out double playTime, out int isRunning);
            info.GetPlayTimeExt(now, out _, out double playTimeExt, out _);
            // Description indexes 0 and 1 give the full and short period names printed together
            // below.
            info.GetDescription(0, out string name);
            info.GetDescription(1, out string shortName);
            info.GetPeriod(out _, out double minPeriodTime, out double maxPeriodTime);
            Console.WriteLine($"Period {period} ({name} / {shortName}), play time {playTime:F1} s (ext {playTimeExt:F1} s), running {isRunning}, period range {minPeriodTime}..{maxPeriodTime} s");

            info.GetPenaltyCount(out uint penaltyCount);
            Console.WriteLine($"Penalties: {penaltyCount}");
            // The count bounds the index, so a count of zero prints only the header line.
            for (uint i = 0; i < penaltyCount; ++i)
            {
                info.GetPenaltyTimeInfo(i, out int ownTeam, out int playerNumber, out double rest);
                info.GetPenaltyTimeInfoExt(now, i, out _, out _, out double restExt);
                Console.WriteLine($"  own team {ownTeam}, player {playerNumber}, rest {rest:F1} s (ext {restExt:F1} s)");
            }

            info.IsShootouts(out bool shootouts);
            info.GetMaxShootoutsCount(out uint shootoutsCount);
            List<string> team1 = new List<string>();
            List<string> team2 = new List<string>();
            // For each attempt index, team 0 and team 1 are read in turn. With a count of 3, each
            // team's list holds three states, joined by spaces.
            for (uint i = 0; i < shootoutsCount; ++i)
            {
                info.GetShootoutState(0, i, out ShootoutState state1);
                info.GetShootoutState(1, i, out ShootoutState state2);
                team1.Add(state1.ToString());
                team2.Add(state2.ToString());
            }
            Console.WriteLine($"Shootouts {shootouts}, count {shootoutsCount}: team 1 {string.Join(" ", team1)}; team 2 {string.Join(" ", team2)}");

            Dictionary<string, string> periodNames = new Dictionary<string, string>();
            // The empty dictionary is passed in for the call to fill, and the second output is
            // discarded.
            info.GetPeriodNames(periodNames, out _);
            List<string> names = new List<string>();
            foreach (var pair in periodNames)
            {
                names.Add($"{pair.Key}={pair.Value}");
            }
            Console.WriteLine($"Period names: {string.Join(", ", names)}");

            info.GetBackTimerInfo(out bool hideZero, out double backTimer);
            Console.WriteLine($"Back timer {backTimer:F1} s, hide zero {hideZero}");

            info.IsAdditionTime(out bool isAdditionTime);
            info.GetAdditionTime(now, out double additionTime, out double maxAdditionTime);
            Console.WriteLine($"Addition time {isAdditionTime}: {additionTime:F1} of {maxAdditionTime}");

            info.GetTimeCount(out int timeCount);
            Console.WriteLine($"Extra timers: {timeCount}");
            // The count is a signed int, so zero or a negative count skips the loop.
            for (int i = 0; i < timeCount; ++i)
            {
                info.GetTimeName(i, out string timeName);
                // The reverse, running and show flags are ints and print as numbers, not booleans.
                info.GetTime(i, now, out double time, out int isReverse, out int timeRunning, out int isShow);
                info.GetTimeRange(i, out double minTime, out double maxTime);
                Console.WriteLine($"  {timeName}: {time:F1} s, reverse {isReverse}, running {timeRunning}, show {isShow}, range {minTime}..{maxTime} s");
            }

            info.GetTeamFouls(out int team1Fouls, out int team2Fouls);
            info.GetTeamTimeouts(out int team1Timeouts, out int team2Timeouts);
            info.GetTeamTimeoutsMax(out int timeoutsMax);
            // The first value of each pair is team 1. For example, fouls of 3 and 5 print as
            // "Fouls 3:5".
            Console.WriteLine($"Fouls {team1Fouls}:{team2Fouls}, timeouts {team1Timeouts}:{team2Timeouts} of {timeoutsMax}");

            info.GetFeedingTeam(out bool useFeeding, out int feedingTeam);
            info.GetGameState(out enumVolleyballGameState gameState);
            Console.WriteLine($"Volleyball: feeding {useFeeding}, team {feedingTeam}, state {gameState}");

            info.GetGoalkeeperUsage(out enumGoalkeeperUsage goalkeeperUsage);
            Console.WriteLine($"Goalkeeper usage: {goalkeeperUsage}");

            // This reuses the same timestamp, so it matches the other time-based values in this
            // snapshot.
            info.GetNonStopPlayTime(now, out double nonStopPlayTime);
            Console.WriteLine($"Non-stop play time: {nonStopPlayTime:F1} s");
        }
    }
}
