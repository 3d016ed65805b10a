/*
 * Drives the SLGetFENVEREXInfo host end to end: a test writes a free loopback port into the
 * registry value NetTCP, starts the host, sends FenverexInfo states through an unsecured net.tcp
 * channel, then reads the results through the host's getters. Sent states carry update times
 * offset from the fixed moment t0, and the Ext and moment-taking getters are asked at At(seconds),
 * so extrapolated clocks come out as exact numbers. The host, the lazily opened sender channel and
 * the release delegate are shared within one test. Dispose runs every collected stop action and
 * then puts the saved NetTCP value back.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Microsoft.Win32;
using SLGetFENVEREXInfoNS;
using Xunit;

namespace SLGetFENVEREXInfo.Tests
{
    // The host creates SLGetFENVEREXInfo and calls InitService; the scoreboard program sends FenverexInfo over net.tcp
    // to the address in the registry value NetTCP; the host reads back through the ISLVHLSport* interfaces.
    public class SLGetFENVEREXInfoTests : IDisposable
    {
        /// <summary>
        /// Opened under HKEY_CURRENT_USER. Tests overwrite its NetTCP value, and Dispose restores
        /// the value read at construction.
        /// </summary>
        private const string RegPath = "Software\\PrivaDor-NSK\\SLGetFENVEREXInfo";
        /// <summary>
        /// A fixed reference moment: State, Added and At all count seconds from it, so a clock sent
        /// "at 0" and read "at 5" has run exactly 5 seconds.
        /// </summary>
        private static readonly DateTime t0 = new DateTime(2026, 1, 1, 12, 0, 0);

        /// <summary>
        /// xUnit builds a new instance of the class for each fact, so every test gets a fresh host
        /// and fresh fields.
        /// </summary>
        private readonly SLGetFENVEREXInfoNS.SLGetFENVEREXInfo host = new SLGetFENVEREXInfoNS.SLGetFENVEREXInfo();
        /// <summary>
        /// Read before any test writes the value. It is null when the value is absent, and
        /// CreateSubKey makes the key if it does not exist.
        /// </summary>
        private readonly object savedAddress = Registry.CurrentUser.CreateSubKey(RegPath).GetValue("NetTCP");
        /// <summary>
        /// Opened by the first Send and reused for every later Send in the same test. The
        /// null-state check calls it directly.
        /// </summary>
        private ISLGetFENVEREXInfoService sender;
        /// <summary>
        /// Multicast delegate of stop actions added by Start. Penalties adds two, the host's
        /// ReleaseService and service.Release, and Dispose invokes them in the order added.
        /// </summary>
        private Action release;

        public void Dispose()
        {
            // Stops listeners before the registry is restored. This still runs when an assertion
            // failed partway through a test.
            release?.Invoke();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegPath))
            {
                if (savedAddress == null)
                {
                    // A value that was absent before the test is removed again; false keeps the
                    // call from throwing when nothing is there.
                    key.DeleteValue("NetTCP", false);
                }
                else
                {
                    key.SetValue("NetTCP", savedAddress);
                }
            }
        }

        /// <summary>
        /// Moment as ticks, the unit the Ext getters take: At(10) is t0 plus 100,000,000 ticks.
        /// </summary>
        private static long At(double seconds)
        {
            return t0.AddSeconds(seconds).Ticks;
        }

        /// <summary>
        /// The address comes as host:port without a scheme, the same form that is written to
        /// NetTCP; security is off, like the sender program's binding.
        /// </summary>
        private static ISLGetFENVEREXInfoService Connect(string address)
        {
            NetTcpBinding binding = new NetTcpBinding();
            binding.Security.Mode = SecurityMode.None;
            return new ChannelFactory<ISLGetFENVEREXInfoService>(binding, "net.tcp://" + address).CreateChannel();
        }

        /// <summary>
        /// Port 0 makes the OS choose a free port, and the listener is stopped again so the port is
        /// open for the host. NetTCP is written before init runs, so init finds this port rather
        /// than the default.
        /// </summary>
        private ISLGetFENVEREXInfoService Start(Action init, Action stop)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string address = "localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegPath))
            {
                key.SetValue("NetTCP", address);
            }
            init();
            // Added only after init has succeeded, so Dispose stops only what actually started.
            release += stop;
            return Connect(address);
        }

        /// <summary>
        /// States go out in the order given, and each one replaces the host's previous state, as
        /// EachStateReplacesTheLast checks.
        /// </summary>
        private void Send(params FenverexInfo[] states)
        {
            if (sender == null)
            {
                sender = Start(host.InitService, host.ReleaseService);
            }
            foreach (FenverexInfo state in states)
            {
                sender.SetFENVEREXParams(state);
            }
        }

        /// <summary>
        /// time is the clock value and seconds its stamp after t0; for example, State(100, 0) read
        /// at At(5) while running gives 105. MaxPeriodTime 1200 is the upper clamp checked in
        /// ReverseTimeAndClamps and reported by GetPeriod.
        /// </summary>
        private static FenverexInfo State(double time, double seconds, bool running = true, int period = 2)
        {
            return new FenverexInfo { IsRunning = running, Period = period, Time = time, LastUpdateTime = t0.AddSeconds(seconds), MaxPeriodTime = 1200 };
        }

        /// <summary>
        /// Only the own penalty's time varies. The other keeps PenaltyID 8 and time 300 so
        /// GetPenaltyById can find it, and PenaltyCount matches the two-entry array.
        /// </summary>
        private static FenverexInfo Penalized(double time, double seconds, double penaltyTime)
        {
            FenverexInfo state = State(time, seconds);
            state.PenaltyCount = 2;
            state.Penalties = new[]
            {
                new PenaltyInfo { IsOwn = true, PlayerNumber = 17, PenaltyID = 7, Time = penaltyTime },
                new PenaltyInfo { IsOwn = false, PlayerNumber = 9, PenaltyID = 8, Time = 300 },
            };
            return state;
        }

        private static FenverexInfo Added(double time, double seconds, double additionTime)
        {
            FenverexInfo state = State(time, seconds);
            state.IsAdditionTime = true;
            state.AdditionTime = additionTime;
            // The addition time is stamped at the same moment as the game clock, so both
            // extrapolate from the same instant.
            state.AdditionTimeLastUpdateTime = state.LastUpdateTime;
            return state;
        }

        private double PlayTime(double seconds)
        {
            // Reads only the extrapolated clock value; the period and running flag are discarded.
            host.GetPlayTimeExt(At(seconds), out _, out double time, out _);
            return time;
        }

        [Fact]
        public void InitServiceWritesDefaultAddressAndReleaseServiceStopsListening()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegPath))
            {
                key.DeleteValue("NetTCP", false);
            }
            host.InitService();
            // Set before the asserts, so the service is released even if one of them fails.
            release = host.ReleaseService;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegPath))
            {
                Assert.Equal("localhost:41041", key.GetValue("NetTCP"));
            }

            // Sent as a stopped clock, so 100 comes back unchanged whatever the present moment is.
            Connect("localhost:41041").SetFENVEREXParams(State(100, 0, false));
            host.GetPlayTime(out _, out double time, out _);
            Assert.Equal(100, time);

            host.ReleaseService();
            // After ReleaseService nothing listens on the default port, so a send must fail.
            Assert.ThrowsAny<Exception>(() => Connect("localhost:41041").SetFENVEREXParams(State(50, 0, false)));
        }

        [Fact]
        public void EachStateReplacesTheLast()
        {
            FenverexInfo first = State(100, 0);
            first.Team1FoulsCount = 3;
            first.PeriodNames = new Dictionary<string, string> { { "1", "1st" }, { "2", "2nd" } };
            first.Team1Shootouts = new[] { ShootoutState.Hit, ShootoutState.Hit };
            FenverexInfo second = State(101, 1);
            second.Team1FoulsCount = 4;
            second.PeriodNames = new Dictionary<string, string> { { "OT", "Overtime" } };
            second.Team1Shootouts = new[] { ShootoutState.Miss };
            // Fouls and period names come only from the second state. For shootouts, kick 0
            // becomes Miss from the second state, while kick 1 keeps the Hit sent in the first
            // state, because the second array has only one element.
            Send(first, second);

            host.GetTeamFouls(out int team1Fouls, out _);
            Assert.Equal(4, team1Fouls);
            Dictionary<string, string> names = new Dictionary<string, string>();
            host.GetPeriodNames(names, out _);
            Assert.Equal(new[] { "OT" }, names.Keys);
            host.GetShootoutState(0, 0, out ShootoutState kick0);
            host.GetShootoutState(0, 1, out ShootoutState kick1);
            Assert.Equal(ShootoutState.Miss, kick0);
            Assert.Equal(ShootoutState.Hit, kick1);
        }

        [Fact]
        public void GameClockAndPeriod()
        {
            FenverexInfo state = State(100, 0);
            // Stamped at the real present moment, so GetPlayTime and GetAnyTime, which use the
            // present, read between 100 and 102, and the Ext call at +5 s reads 105.
            state.LastUpdateTime = DateTime.Now;
            state.MinPeriodTime = 0;
            state.PeriodName = "2nd Period";
            state.PeriodShortName = "P2";
            Send(state);

            host.GetPlayTimeExt(state.LastUpdateTime.AddSeconds(5).Ticks, out uint period, out double time, out int running);
            Assert.Equal(2u, period);
            Assert.Equal(105, time, 3);
            Assert.Equal(1, running);
            host.GetPlayTime(out period, out time, out running);
            Assert.InRange(time, 100, 102);
            host.GetAnyTime(out int playing, out time, out running);
            Assert.Equal(1, playing);
            Assert.InRange(time, 100, 102);
            // Index 0 gives the full period name and index 1 the short name.
            host.GetDescription(0, out string name);
            host.GetDescription(1, out string shortName);
            Assert.Equal("2nd Period", name);
            Assert.Equal("P2", shortName);
            host.GetPeriod(out period, out double min, out double max);
            Assert.Equal(new[] { 2, 0, 1200.0 }, new[] { period, min, max });
        }

        [Fact]
        public void Penalties()
        {
            Send(Penalized(100, 0, 120));

            host.GetPenaltyCount(out uint count);
            Assert.Equal(2u, count);
            // Own penalty 120 stamped at 0, read at At(10): 120 - 10 = 110, with IsOwn reported as
            // 1.
            host.GetPenaltyTimeInfoExt(At(10), 0, out int own, out int player, out double rest);
            Assert.Equal(new[] { 1, 17, 110.0 }, new double[] { own, player, rest });
            host.GetPenaltyTimeInfo(1, out own, out player, out rest);
            // the clock has run since t0 long ago: the rest is held at MinPenaltyTime
            Assert.Equal(new[] { 0, 9, 0.0 }, new double[] { own, player, rest });

            // A separate service object; Start gives it a new port and NetTCP value, and its
            // Release joins the release delegate.
            SLGetFENVEREXInfoService service = new SLGetFENVEREXInfoService();
            Start(service.Init, service.Release).SetFENVEREXParams(Penalized(100, 0, 120));
            service.GetPenaltyById(8, out PenaltyInfo penalty);
            Assert.Equal(9, penalty.PlayerNumber);
            // An id that matches no penalty yields null rather than an exception.
            service.GetPenaltyById(99, out penalty);
            Assert.Null(penalty);
        }

        [Fact]
        public void Shootouts()
        {
            FenverexInfo state = State(0, 0, false);
            state.IsShootouts = true;
            state.Team1Shootouts = new[] { ShootoutState.Hit, ShootoutState.Miss };
            state.Team2Shootouts = new[] { ShootoutState.Miss };
            Send(state);

            host.IsShootouts(out bool shootouts);
            Assert.True(shootouts);
            host.GetMaxShootoutsCount(out uint max);
            // Five kicks per team can be read, indices 0 to 4. Index 2 lies past team 1's two sent
            // kicks and reads as Init, while index 5 throws in the out-of-range test.
            Assert.Equal(5u, max);
            host.GetShootoutState(0, 1, out ShootoutState team1Kick1);
            host.GetShootoutState(0, 2, out ShootoutState team1Kick2);
            host.GetShootoutState(1, 0, out ShootoutState team2Kick0);
            Assert.Equal(new[] { ShootoutState.Miss, ShootoutState.Init, ShootoutState.Miss }, new[] { team1Kick1, team1Kick2, team2Kick0 });
        }

        [Fact]
        public void PeriodNames()
        {
            FenverexInfo state = State(100, 0);
            state.PeriodNames = new Dictionary<string, string> { { "1", "1st" }, { "2", "2nd" } };
            Send(state);

            Dictionary<string, string> names = new Dictionary<string, string> { { "old", "old" } };
            // The caller's dictionary is cleared ("old" disappears) and refilled with the sent
            // names, and the current period comes back as well.
            host.GetPeriodNames(names, out uint period);
            Assert.Equal(2u, period);
            Assert.Equal(state.PeriodNames, names);
        }

        [Fact]
        public void BackTimer()
        {
            FenverexInfo state = State(100, 0);
            state.HideZero = true;
            state.BackTimerTime = 24;
            state.BackTimerLastUpdateTime = DateTime.Now;
            Send(state);

            // The back timer counts down from 24 stamped at the present moment, so the rest read
            // straight after sending lies between 22 and 24.
            host.GetBackTimerInfo(out bool hideZero, out double rest);
            Assert.True(hideZero);
            Assert.InRange(rest, 22, 24);
        }

        [Fact]
        public void AdditionTime()
        {
            FenverexInfo state = Added(100, 0, 10);
            state.MaxAdditionTime = 3;
            Send(state);

            host.IsAdditionTime(out bool isAdditionTime);
            Assert.True(isAdditionTime);
            // Addition time runs forward: 10 at 0 read at At(6) gives 16. MaxAdditionTime 3 is
            // returned as sent and does not cap the 16.
            host.GetAdditionTime(At(6), out double addTime, out double max);
            Assert.Equal(new[] { 16, 3.0 }, new[] { addTime, max });
        }

        [Fact]
        public void ExtraTimers()
        {
            FenverexInfo state = State(100, 0);
            state.Times = new[]
            {
                new TimeInfo { Name = "Shot", Time = 24, MaxTime = 24, IsReverse = true, IsRunning = true, IsShow = true, LastUpdateTime = t0 },
                new TimeInfo { Name = "Timeout", Time = 30, MinTime = 5, MaxTime = 60, LastUpdateTime = t0 },
            };
            Send(state);

            host.GetTimeCount(out int count);
            Assert.Equal(2, count);
            // The shot timer is reverse and running, 24 at t0 read at At(4): 24 - 4 = 20, with
            // each flag reported as 1.
            host.GetTime(0, At(4), out double time, out int reverse, out int running, out int show);
            Assert.Equal(new[] { 20, 1, 1, 1.0 }, new[] { time, reverse, running, show });
            host.GetTimeName(1, out string name);
            Assert.Equal("Timeout", name);
            host.GetTimeRange(1, out double min, out double max);
            Assert.Equal(new[] { 5, 60.0 }, new[] { min, max });
        }

        [Fact]
        public void FoulsAndTimeouts()
        {
            FenverexInfo state = State(100, 0);
            state.Team1FoulsCount = 2;
            state.Team2FoulsCount = 5;
            state.Team1TimeoutsCount = 1;
            state.Team2TimeoutsCount = 3;
            state.TeamTimoutsCountMax = 4;
            Send(state);

            host.GetTeamFouls(out int team1Fouls, out int team2Fouls);
            host.GetTeamTimeouts(out int team1Timeouts, out int team2Timeouts);
            host.GetTeamTimeoutsMax(out int timeoutsMax);
            Assert.Equal(new[] { 2, 5, 1, 3, 4 }, new[] { team1Fouls, team2Fouls, team1Timeouts, team2Timeouts, timeoutsMax });
        }

        [Fact]
        public void Volleyball()
        {
            FenverexInfo state = State(0, 0, false);
            state.UseFeeding = true;
            state.FeedingTeam = 2;
            state.VolleyballGameState = enumVolleyballGameState.Team2SetPoint;
            Send(state);

            host.GetFeedingTeam(out bool useFeeding, out int feedingTeam);
            Assert.True(useFeeding);
            Assert.Equal(2, feedingTeam);
            host.GetGameState(out enumVolleyballGameState gameState);
            Assert.Equal(enumVolleyballGameState.Team2SetPoint, gameState);
        }

        [Fact]
        public void GoalkeeperUsage()
        {
            FenverexInfo state = State(100, 0);
            state.GoalkeeperUsage = enumGoalkeeperUsage.Team1EmptyNet;
            Send(state);

            host.GetGoalkeeperUsage(out enumGoalkeeperUsage usage);
            Assert.Equal(enumGoalkeeperUsage.Team1EmptyNet, usage);
        }

        [Fact]
        public void NonStopPlayTime()
        {
            FenverexInfo state = State(100, 0);
            state.NonStopPlayStartTime = t0;
            Send(state);

            // The run started at t0, so 30 seconds have passed at At(30). Once a stopped state
            // arrives, the same query gives 0.
            host.GetNonStopPlayTime(At(30), out double running);
            Assert.Equal(30, running, 3);
            Send(State(101, 1, false));
            host.GetNonStopPlayTime(At(30), out double stopped);
            Assert.Equal(0, stopped);
        }

        [Fact]
        public void RunningClockKeepsItsBaseWithinTwoTenthsAndTakesDriftStartStopAndPeriodChange()
        {
            // Trace: 101.1 at 1 was predicted as 101, off by 0.1, so the base 100 at 0 is kept and
            // the clock reads 105 at 5. Next, 103 at 2 is off by 1 from the predicted 102, so 103
            // becomes the new base and the clock reads 106. Next, 103.1 at 2 is off by only 0.1,
            // but the period changed to 3, so it is taken anyway and reads 106.1. Finally, a stop
            // followed by a start forces the new base 103.2, which reads 106.2.
            Send(State(100, 0));
            Send(State(101.1, 1));
            Assert.Equal(105, PlayTime(5), 3);
            Send(State(103, 2));
            Assert.Equal(106, PlayTime(5), 3);
            Send(State(103.1, 2, true, 3));
            Assert.Equal(106.1, PlayTime(5), 3);
            Send(State(103.15, 2, false, 3), State(103.2, 2, true, 3));
            Assert.Equal(106.2, PlayTime(5), 3);
        }

        [Fact]
        public void PenaltyKeepsItsBaseWithinHalfASecond()
        {
            // Trace: 119.3 at 1 differs by 0.3 from the predicted 119, so the base 120 at 0 stays
            // and the rest reads 118 at 2. Then 117 at 2 is off by 1 from the predicted 118, so it
            // is taken and reads 116 at 3.
            Send(Penalized(100, 0, 120), Penalized(101, 1, 119.3));
            host.GetPenaltyTimeInfoExt(At(2), 0, out _, out _, out double rest);
            Assert.Equal(118, rest, 3);
            Send(Penalized(102, 2, 117));
            host.GetPenaltyTimeInfoExt(At(3), 0, out _, out _, out rest);
            Assert.Equal(116, rest, 3);
        }

        [Fact]
        public void AdditionTimeKeepsItsBaseWithinTwoTenths()
        {
            // 15 at 5 is exactly what 10 at 0 predicts, so either base gives 10 + 6 = 16 at At(6).
            Send(Added(100, 0, 10), Added(105, 5, 15));
            host.GetAdditionTime(At(6), out double addTime, out _);
            Assert.Equal(16, addTime, 3);
        }

        [Fact]
        public void ReverseTimeAndClamps()
        {
            FenverexInfo state = State(600, 0);
            state.IsReverseTime = true;
            state.BackTimerTime = 24;
            state.BackTimerLastUpdateTime = t0;
            state.Times = new[] { new TimeInfo { Time = 5, MaxTime = 24, IsReverse = true, IsRunning = true, RangedTime = true, LastUpdateTime = t0 } };
            Send(state);

            // The reverse clock counts down from 600: it reads 590 at 10, and 600 - 700 is held at
            // 0. The ranged timer would reach 5 - 10 = -5 and is held at 0. The back timer,
            // stamped at t0, also reads 0.
            Assert.Equal(590, PlayTime(10), 3);
            Assert.Equal(0, PlayTime(700));
            host.GetTime(0, At(10), out double timer, out _, out _, out _);
            Assert.Equal(0, timer);
            host.GetBackTimerInfo(out _, out double backTimer);
            Assert.Equal(0, backTimer);
            // A forward clock at 1195 stamped at 1 would reach 1205 at 11, but it is held at
            // MaxPeriodTime 1200.
            Send(State(1195, 1));
            Assert.Equal(1200, PlayTime(11));
        }

        [Fact]
        public void OutOfRangeIndexesAndNullStateAreRefused()
        {
            Send(Penalized(100, 0, 120));

            // Penalty index 2 is past the count of 2, so it throws. Shootout kick index 5 and team
            // index 2 are also refused.
            Assert.Throws<IndexOutOfRangeException>(() => host.GetPenaltyTimeInfo(2, out _, out _, out _));
            Assert.Throws<IndexOutOfRangeException>(() => host.GetPenaltyTimeInfoExt(At(1), 2, out _, out _, out _));
            Assert.Throws<IndexOutOfRangeException>(() => host.GetShootoutState(0, 5, out _));
            Assert.Throws<IndexOutOfRangeException>(() => host.GetShootoutState(1, 5, out _));
            Assert.Throws<IndexOutOfRangeException>(() => host.GetShootoutState(2, 0, out _));
            // With no Times sent, index 0 does not throw: every value reads 0 and the name reads
            // empty.
            host.GetTime(0, At(1), out double time, out int reverse, out int running, out int show);
            host.GetTimeRange(0, out double min, out double max);
            host.GetTimeName(0, out string name);
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0.0 }, new[] { time, reverse, running, show, min, max });
            Assert.Equal(string.Empty, name);

            // A null state reaches the client as a FaultException. The previous state stays in
            // place, so the penalty count is still 2.
            Assert.ThrowsAny<FaultException>(() => sender.SetFENVEREXParams(null));
            host.GetPenaltyCount(out uint count);
            Assert.Equal(2u, count);
        }
    }
}
