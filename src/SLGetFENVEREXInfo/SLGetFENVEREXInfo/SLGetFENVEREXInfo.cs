/*
 * Exposes a live scoreboard snapshot to COM clients through a set of read-only getter interfaces.
 * The data lives in one FenverexInfo object owned by a SLGetFENVEREXInfoService, which InitService
 * starts and ReleaseService releases. Most getters take a lock on that object and copy fields into
 * out parameters. For running clocks they extrapolate the stored value by the ticks elapsed since
 * its last-update timestamp, then clamp where limits are defined. The "Ext" and other
 * currTime-taking methods let the caller supply that current tick count instead of DateTime.Now.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;

namespace SLGetFENVEREXInfoNS
{

    /// <summary>
    /// Snapshot of the game state. It is marked for data-contract serialization, so each DataMember
    /// field is part of its serialized shape.
    /// </summary>
    [DataContract]
    public class FenverexInfo
    {
        [DataMember]
        public bool IsReverseTime;
        [DataMember]
        public bool IsRunning;
        [DataMember]
        public int Period;
        /// <summary>
        /// Clock value in seconds as of LastUpdateTime. Readers add or subtract the elapsed time
        /// while IsRunning is set.
        /// </summary>
        [DataMember]
        public double Time;
        [DataMember]
        public PenaltyInfo[] Penalties;
        /// <summary>
        /// Number of valid Penalties entries. The penalty getters bound their index by this count,
        /// not by the array length.
        /// </summary>
        [DataMember]
        public int PenaltyCount;
        [DataMember]
        public string PeriodName;
        [DataMember]
        public string PeriodShortName;
        [DataMember]
        public DateTime LastUpdateTime;
        /// <summary>
        /// MaxPeriodTime and MinPeriodTime clamp the extrapolated period clock in both directions.
        /// </summary>
        [DataMember]
        public double MaxPeriodTime;
        [DataMember]
        public double MinPeriodTime;
        [DataMember]
        public double MaxPenaltyTime;
        [DataMember]
        public double MinPenaltyTime;
        [DataMember]
        public ShootoutState[] Team1Shootouts;
        [DataMember]
        public ShootoutState[] Team2Shootouts;
        [DataMember]
        public bool IsShootouts;
        [DataMember]
        public Dictionary<string, string> PeriodNames;
        /// <summary>
        /// Countdown value as of BackTimerLastUpdateTime. It is extrapolated only while the main
        /// IsRunning flag is set.
        /// </summary>
        [DataMember]
        public double BackTimerTime;
        [DataMember]
        public DateTime BackTimerLastUpdateTime;
        [DataMember]
        public double MinBackTimerTime;
        [DataMember]
        public bool HideZero;
        [DataMember]
        public bool IsAdditionTime;
        /// <summary>
        /// Seconds of added time as of AdditionTimeLastUpdateTime. It counts upward and is never
        /// clamped to MaxAdditionTime here.
        /// </summary>
        [DataMember]
        public double AdditionTime;
        [DataMember]
        public double MaxAdditionTime;
        [DataMember]
        public DateTime AdditionTimeLastUpdateTime;
        [DataMember]
        public bool IsStopTimeDuringAdditionTime;
        /// <summary>
        /// Extra independent clocks, which may be null. Each has its own running flag and
        /// timestamp, and GetTime extrapolates it from them.
        /// </summary>
        [DataMember]
        public TimeInfo[] Times;
        [DataMember]
        public int Team1FoulsCount;
        [DataMember]
        public int Team2FoulsCount;
        [DataMember]
        public int Team1TimeoutsCount;
        [DataMember]
        public int Team2TimeoutsCount;
        [DataMember]
        public int TeamTimoutsCountMax;
        [DataMember]
        public int FeedingTeam;
        [DataMember]
        public bool UseFeeding;
        [DataMember]
        public enumVolleyballGameState VolleyballGameState;
        [DataMember]
        public enumGoalkeeperUsage GoalkeeperUsage;
        /// <summary>
        /// DateTime.MinValue, the default, means no non-stop interval is active, and
        /// GetNonStopPlayTime then reports 0.
        /// </summary>
        [DataMember]
        public DateTime NonStopPlayStartTime;
    }

    /// <summary>
    /// One entry of the penalty list. Its Time is the remaining penalty in seconds.
    /// GetPenaltyTimeInfo counts it down from a per-index timestamp supplied by the service, not
    /// from a field here.
    /// </summary>
    [DataContract]
    public class PenaltyInfo
    {
        [DataMember]
        public bool IsOwn;
        [DataMember]
        public double Time;
        [DataMember]
        public int PlayerNumber;
        [DataMember]
        public int PenaltyID;
    }

    /// <summary>
    /// Description of one auxiliary clock. MinTime and MaxTime are applied only when RangedTime is
    /// set.
    /// </summary>
    [DataContract]
    public class TimeInfo
    {
        [DataMember]
        public double MinTime;
        [DataMember]
        public double MaxTime;
        [DataMember]
        public bool IsReverse;
        [DataMember]
        public double Time;
        [DataMember]
        public DateTime LastUpdateTime;
        [DataMember]
        public bool IsRunning;
        [DataMember]
        public string Name;
        [DataMember]
        public bool IsShow;
        [DataMember]
        public bool RangedTime;
    }

    /// <summary>
    /// COM registration. ClassInterfaceType.None generates no class interface, so clients reach the
    /// members only through the implemented interfaces, and the ProgId allows creation by name.
    /// </summary>
    [Guid("9F6EE0BB-FD3A-4f64-A6A3-6AE10A789167")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("SLGetFENVEREXInfo.SLGetFENVEREXInfo")]
    public class SLGetFENVEREXInfo : ISLGetFENVEREXInfo, ISLVHLSportTime, ISLVHLSportPenaltyTime,
        ISLVHLSportTime2, ISLVHLSportPenaltyTime2,
        ISLVHLSportShootouts,
        ISLVHLSportTime3,
        ISLVHLSportTime4,
        ISLVHLSportAdditionTime,
        ISLVHLSportTimeExt,
        ISLVHLSportTime5,
        ISLVHLSportVolleyball,
        ISLVHLSportGoalkeeperUsage,
        ISLVHLSportNonStopPlayTime
    {
        /// <summary>
        /// Created with the object. It holds the FenverexInfo instance that every getter reads and
        /// that its lock statements synchronize on.
        /// </summary>
        private SLGetFENVEREXInfoService _infoService = new SLGetFENVEREXInfoService();

        public void InitService()
        {
            _infoService.Init();
        }

        public void ReleaseService()
        {
            _infoService.Release();
        }

        /// <summary>
        /// Always reports playing as 1. It delegates to GetPlayTime and discards the period number.
        /// </summary>
        public void GetAnyTime(out int pbPlaying, out double pfCurrentTimeInSec, out int pbIsRunning)
        {
            pbPlaying = 1;
            uint pnPeriod;
            GetPlayTime(out pnPeriod, out pfCurrentTimeInSec, out pbIsRunning);
        }

        /// <summary>
        /// Index 0 selects the full period name. Any other value, including negative ones, selects
        /// the short name.
        /// </summary>
        public void GetDescription(int nIndex, out string pstrInfo)
        {
            lock (_infoService.FenverexInfo)
            {
                if (nIndex == 0)
                    pstrInfo = _infoService.FenverexInfo.PeriodName;
                else
                    pstrInfo = _infoService.FenverexInfo.PeriodShortName;
            }
        }

        /// <summary>
        /// The period clock is reconstructed from the last stored value. For example, with Time
        /// 600, reverse set and 2.5 s since LastUpdateTime, the result is 597.5. The lower clamp
        /// runs before the upper one, so if MinPeriodTime exceeded MaxPeriodTime the result would
        /// be MaxPeriodTime.
        /// </summary>
        public void GetPlayTime(out uint pnPeriod, out double pfPlayTimeInSec, out int pbIsRunning)
        {
            lock (_infoService.FenverexInfo)
            {
                pnPeriod = (uint)_infoService.FenverexInfo.Period;
                pbIsRunning = _infoService.FenverexInfo.IsRunning ? 1 : 0;
                if (_infoService.FenverexInfo.IsRunning)
                {
                    // Elapsed seconds are the tick difference divided by TicksPerSecond. Ticks
                    // ignore DateTimeKind, so LastUpdateTime must be on the same clock as
                    // DateTime.Now (local time) to give a correct difference.
                    pfPlayTimeInSec = _infoService.FenverexInfo.IsReverseTime ?
                        _infoService.FenverexInfo.Time - (DateTime.Now.Ticks - _infoService.FenverexInfo.LastUpdateTime.Ticks) / (double)TimeSpan.TicksPerSecond :
                        _infoService.FenverexInfo.Time + (DateTime.Now.Ticks - _infoService.FenverexInfo.LastUpdateTime.Ticks) / (double)TimeSpan.TicksPerSecond;
                }
                else
                {
                    pfPlayTimeInSec = _infoService.FenverexInfo.Time;
                }
                pfPlayTimeInSec = pfPlayTimeInSec < _infoService.FenverexInfo.MinPeriodTime ? _infoService.FenverexInfo.MinPeriodTime : pfPlayTimeInSec;
                pfPlayTimeInSec = pfPlayTimeInSec > _infoService.FenverexInfo.MaxPeriodTime ? _infoService.FenverexInfo.MaxPeriodTime : pfPlayTimeInSec;
            }
        }

        /// <summary>
        /// Same calculation as GetPlayTime, but against the caller's tick count. A currTime of 0 or
        /// less returns the stored Time unchanged, with no fallback to DateTime.Now.
        /// </summary>
        public void GetPlayTimeExt(long currTime, out uint pnPeriod, out double pfPlayTimeInSec, out int pbIsRunning)
        {
            lock (_infoService.FenverexInfo)
            {
                pnPeriod = (uint)_infoService.FenverexInfo.Period;
                pbIsRunning = _infoService.FenverexInfo.IsRunning ? 1 : 0;
                if (_infoService.FenverexInfo.IsRunning && currTime > 0)
                {
                    pfPlayTimeInSec = _infoService.FenverexInfo.IsReverseTime ?
                        _infoService.FenverexInfo.Time - (currTime - _infoService.FenverexInfo.LastUpdateTime.Ticks) / (double)TimeSpan.TicksPerSecond :
                        _infoService.FenverexInfo.Time + (currTime - _infoService.FenverexInfo.LastUpdateTime.Ticks) / (double)TimeSpan.TicksPerSecond;
                }
                else
                {
                    pfPlayTimeInSec = _infoService.FenverexInfo.Time;
                }
                pfPlayTimeInSec = pfPlayTimeInSec < _infoService.FenverexInfo.MinPeriodTime ? _infoService.FenverexInfo.MinPeriodTime : pfPlayTimeInSec;
                pfPlayTimeInSec = pfPlayTimeInSec > _infoService.FenverexInfo.MaxPeriodTime ? _infoService.FenverexInfo.MaxPeriodTime : pfPlayTimeInSec;
            }
        }

        public void GetPenaltyTimeInfo(uint dwIndex, out int pbOwnTeam, out int pnPlayerNumber, out double pfRestPenaltyTime)
        {
            lock (_infoService.FenverexInfo)
            {
                // The uint index and the int count are compared as long, so a negative
                // PenaltyCount makes every index throw.
                if (dwIndex >= _infoService.FenverexInfo.PenaltyCount)
                    throw new IndexOutOfRangeException("Penalty index out of range (GetPenaltyTimeInfo).");

                pbOwnTeam = _infoService.FenverexInfo.Penalties[dwIndex].IsOwn ? 1 : 0;
                pnPlayerNumber = _infoService.FenverexInfo.Penalties[dwIndex].PlayerNumber;
                // The remaining time uses the game's IsRunning flag, not a per-penalty flag. It
                // counts down from the timestamp the service keeps for this index, so penalties
                // updated at different moments extrapolate independently.
                if (_infoService.FenverexInfo.IsRunning)
                {
                    pfRestPenaltyTime = _infoService.FenverexInfo.Penalties[dwIndex].Time - (DateTime.Now.Ticks - _infoService.LastPenUpdateTime((int)dwIndex).Ticks) / (double)TimeSpan.TicksPerSecond;
                }
                else
                {
                    pfRestPenaltyTime = _infoService.FenverexInfo.Penalties[dwIndex].Time;
                }
                // Only a lower bound exists. For example, with Time 5, 7 s elapsed and
                // MinPenaltyTime 0, the raw -2 becomes 0.
                pfRestPenaltyTime = pfRestPenaltyTime < _infoService.FenverexInfo.MinPenaltyTime ? _infoService.FenverexInfo.MinPenaltyTime : pfRestPenaltyTime;
            }
        }

        /// <summary>
        /// Variant of GetPenaltyTimeInfo that uses the caller's tick count. A currTime of 0 or less
        /// freezes the value at the stored Time.
        /// </summary>
        public void GetPenaltyTimeInfoExt(long currTime, uint dwIndex, out int pbOwnTeam, out int pnPlayerNumber, out double pfRestPenaltyTime)
        {
            lock (_infoService.FenverexInfo)
            {
                if (dwIndex >= _infoService.FenverexInfo.PenaltyCount)
                    throw new IndexOutOfRangeException("Penalty index out of range (GetPenaltyTimeInfoExt).");

                pbOwnTeam = _infoService.FenverexInfo.Penalties[dwIndex].IsOwn ? 1 : 0;
                pnPlayerNumber = _infoService.FenverexInfo.Penalties[dwIndex].PlayerNumber;
                if (_infoService.FenverexInfo.IsRunning && currTime > 0)
                {
                    pfRestPenaltyTime = _infoService.FenverexInfo.Penalties[dwIndex].Time - (currTime - _infoService.LastPenUpdateTime((int)dwIndex).Ticks) / (double)TimeSpan.TicksPerSecond;
                }
                else
                {
                    pfRestPenaltyTime = _infoService.FenverexInfo.Penalties[dwIndex].Time;
                }
                pfRestPenaltyTime = pfRestPenaltyTime < _infoService.FenverexInfo.MinPenaltyTime ? _infoService.FenverexInfo.MinPenaltyTime : pfRestPenaltyTime;
            }
        }

        public void GetPenaltyCount(out uint pdwCnt)
        {
            lock (_infoService.FenverexInfo)
            {
                pdwCnt = (uint)_infoService.FenverexInfo.PenaltyCount;
            }
        }

        public void IsShootouts(out bool bShootouts)
        {
            lock (_infoService.FenverexInfo)
            {
                bShootouts = _infoService.FenverexInfo.IsShootouts;
            }
        }

        /// <summary>
        /// Reports the length of the team 1 array only. Team 2 may differ, and GetShootoutState
        /// checks each array separately.
        /// </summary>
        public void GetMaxShootoutsCount(out uint count)
        {
            lock (_infoService.FenverexInfo)
            {
                count = (uint)_infoService.FenverexInfo.Team1Shootouts.Length;
            }
        }

        /// <summary>
        /// team 0 reads Team1Shootouts and team 1 reads Team2Shootouts. Any other team value, or an
        /// index at or past that array's length, throws IndexOutOfRangeException.
        /// </summary>
        public void GetShootoutState(uint team, uint index, out ShootoutState state)
        {
            lock (_infoService.FenverexInfo)
            {
                if (team == 0)
                {
                    if (index < 0 || index >= _infoService.FenverexInfo.Team1Shootouts.Length)
                        throw new IndexOutOfRangeException("Shootout index for team1 out of range (GetShootoutState).");

                    state = _infoService.FenverexInfo.Team1Shootouts[index];
                }
                else if (team == 1)
                {
                    if (index < 0 || index >= _infoService.FenverexInfo.Team2Shootouts.Length)
                        throw new IndexOutOfRangeException("Shootout index for team2 out of range (GetShootoutState).");

                    state = _infoService.FenverexInfo.Team2Shootouts[index];
                }
                else
                    throw new IndexOutOfRangeException("Shootout team index out of range - must be 0 or 1 (GetShootoutState).");
            }
        }

        /// <summary>
        /// The period is returned even when the dictionary is null. Otherwise the caller's
        /// dictionary is emptied and refilled, so earlier entries do not survive and the source
        /// keys cannot collide.
        /// </summary>
        public void GetPeriodNames(Dictionary<string, string> periodNames, out uint period)
        {
            lock (_infoService.FenverexInfo)
            {
                period = (uint)_infoService.FenverexInfo.Period;
                if (periodNames == null)
                    return;

                periodNames.Clear();
                foreach (var name in _infoService.FenverexInfo.PeriodNames)
                    periodNames.Add(name.Key, name.Value);
            }
        }

        /// <summary>
        /// Countdown extrapolated from BackTimerLastUpdateTime while the game clock runs. For
        /// example, BackTimerTime 24 and 3 s elapsed give 21, which is then raised to
        /// MinBackTimerTime if below it.
        /// </summary>
        public void GetBackTimerInfo(out bool bHideZero, out double restBackTimerTime)
        {
            lock (_infoService.FenverexInfo)
            {
                bHideZero = _infoService.FenverexInfo.HideZero;
                if (_infoService.FenverexInfo.IsRunning)
                {
                    restBackTimerTime = _infoService.FenverexInfo.BackTimerTime -
                        (DateTime.Now.Ticks - _infoService.FenverexInfo.BackTimerLastUpdateTime.Ticks) / (double)TimeSpan.TicksPerSecond;
                }
                else
                {
                    restBackTimerTime = _infoService.FenverexInfo.BackTimerTime;
                }
                restBackTimerTime = restBackTimerTime < _infoService.FenverexInfo.MinBackTimerTime ? _infoService.FenverexInfo.MinBackTimerTime : restBackTimerTime;
            }
        }

        public void IsAdditionTime(out bool bAdditionTime)
        {
            lock (_infoService.FenverexInfo)
            {
                bAdditionTime = _infoService.FenverexInfo.IsAdditionTime;
            }
        }

        /// <summary>
        /// Added time grows only when the game runs, addition time is active and currTime is
        /// positive. Both the value and MaxAdditionTime are returned unclamped, so the caller
        /// decides how to treat overrun.
        /// </summary>
        public void GetAdditionTime(long currTime, out double addTime, out double maxAdditionTime)
        {
            lock (_infoService.FenverexInfo)
            {
                if (_infoService.FenverexInfo.IsRunning && _infoService.FenverexInfo.IsAdditionTime && currTime > 0)
                {
                    addTime = _infoService.FenverexInfo.AdditionTime +
                        (currTime - _infoService.FenverexInfo.AdditionTimeLastUpdateTime.Ticks) / (double)TimeSpan.TicksPerSecond;
                }
                else
                {
                    addTime = _infoService.FenverexInfo.AdditionTime;
                }
                maxAdditionTime = _infoService.FenverexInfo.MaxAdditionTime;
            }
        }

        /// <summary>
        /// A null Times array counts as zero clocks, which matches the empty results GetTime,
        /// GetTimeRange and GetTimeName give for any index.
        /// </summary>
        public void GetTimeCount(out int timeCount)
        {
            lock (_infoService.FenverexInfo)
            {
                if (_infoService.FenverexInfo.Times == null)
                    timeCount = 0;
                else
                    timeCount = _infoService.FenverexInfo.Times.Length;
            }
        }

        /// <summary>
        /// An invalid index or null array gives all-zero outputs instead of an exception. This
        /// check reads Times before the lock is taken.
        /// </summary>
        public void GetTime(int timeInd, long currTime, out double timeInSec, out int isReverseTime, out int isRunning, out int isShow)
        {
            if (_infoService.FenverexInfo.Times == null || timeInd < 0 || timeInd >= _infoService.FenverexInfo.Times.Length)
            {
                isReverseTime = 0;
                timeInSec = 0;
                isRunning = 0;
                isShow = 0;
                return;
            }

            lock (_infoService.FenverexInfo)
            {
                isReverseTime = _infoService.FenverexInfo.Times[timeInd].IsReverse ? 1 : 0;
                isRunning = _infoService.FenverexInfo.Times[timeInd].IsRunning ? 1 : 0;
                isShow = _infoService.FenverexInfo.Times[timeInd].IsShow ? 1 : 0;
                // The clock's own IsRunning flag governs extrapolation, not the game-level flag. A
                // currTime of 0 or less returns the stored value.
                if (_infoService.FenverexInfo.Times[timeInd].IsRunning && currTime > 0)
                {
                    timeInSec = _infoService.FenverexInfo.Times[timeInd].IsReverse ?
                        _infoService.FenverexInfo.Times[timeInd].Time - (currTime - _infoService.FenverexInfo.Times[timeInd].LastUpdateTime.Ticks) / (double)TimeSpan.TicksPerSecond :
                        _infoService.FenverexInfo.Times[timeInd].Time + (currTime - _infoService.FenverexInfo.Times[timeInd].LastUpdateTime.Ticks) / (double)TimeSpan.TicksPerSecond;
                }
                else
                {
                    timeInSec = _infoService.FenverexInfo.Times[timeInd].Time;
                }
                // Clamping applies only to ranged clocks. An unranged reverse clock can therefore
                // go negative, for example Time 10 with 12 s elapsed gives -2.
                if (_infoService.FenverexInfo.Times[timeInd].RangedTime)
                {
                    timeInSec = timeInSec < _infoService.FenverexInfo.Times[timeInd].MinTime ? _infoService.FenverexInfo.Times[timeInd].MinTime : timeInSec;
                    timeInSec = timeInSec > _infoService.FenverexInfo.Times[timeInd].MaxTime ? _infoService.FenverexInfo.Times[timeInd].MaxTime : timeInSec;
                }
            }
        }

        /// <summary>
        /// Returns 0 and 0 for a null array or an out-of-range index, so callers cannot tell that
        /// case apart from a real zero range.
        /// </summary>
        public void GetTimeRange(int timeInd, out double minInSec, out double maxInSec)
        {
            if (_infoService.FenverexInfo.Times == null || timeInd < 0 || timeInd >= _infoService.FenverexInfo.Times.Length)
            {
                minInSec = 0;
                maxInSec = 0;
                return;
            }

            lock (_infoService.FenverexInfo)
            {
                minInSec = _infoService.FenverexInfo.Times[timeInd].MinTime;
                maxInSec = _infoService.FenverexInfo.Times[timeInd].MaxTime;
            }
        }

        /// <summary>
        /// Out-of-range indexes yield String.Empty. A valid index returns the stored Name as it is,
        /// which may be null.
        /// </summary>
        public void GetTimeName(int timeInd, out string name)
        {
            if (_infoService.FenverexInfo.Times == null || timeInd < 0 || timeInd >= _infoService.FenverexInfo.Times.Length)
            {
                name = String.Empty;
                return;
            }

            lock (_infoService.FenverexInfo)
            {
                name = _infoService.FenverexInfo.Times[timeInd].Name;
            }
        }

        /// <summary>
        /// Returns the same bounds that GetPlayTime and GetPlayTimeExt clamp against, together with
        /// the current period.
        /// </summary>
        public void GetPeriod(out uint period, out double minPeriodTime, out double maxPeriodTime)
        {
            lock (_infoService.FenverexInfo)
            {
                period = (uint)_infoService.FenverexInfo.Period;
                minPeriodTime = _infoService.FenverexInfo.MinPeriodTime;
                maxPeriodTime = _infoService.FenverexInfo.MaxPeriodTime;
            }
        }

        public void GetTeamFouls(out int team1FoulsCount, out int team2FoulsCount)
        {
            lock (_infoService.FenverexInfo)
            {
                team1FoulsCount = _infoService.FenverexInfo.Team1FoulsCount;
                team2FoulsCount = _infoService.FenverexInfo.Team2FoulsCount;
            }
        }

        public void GetTeamTimeouts(out int team1TimeoutsCount, out int team2TimeoutsCount)
        {
            lock (_infoService.FenverexInfo)
            {
                team1TimeoutsCount = _infoService.FenverexInfo.Team1TimeoutsCount;
                team2TimeoutsCount = _infoService.FenverexInfo.Team2TimeoutsCount;
            }
        }

        /// <summary>
        /// Reads the single maximum shared by both teams.
        /// </summary>
        public void GetTeamTimeoutsMax(out int teamTimeoutsMax)
        {
            lock (_infoService.FenverexInfo)
            {
                teamTimeoutsMax = _infoService.FenverexInfo.TeamTimoutsCountMax;
            }
        }

        /// <summary>
        /// feedingTeam is returned even when bUseFeeding is false. The caller must check the flag
        /// first.
        /// </summary>
        public void GetFeedingTeam(out bool bUseFeeding, out int feedingTeam)
        {
            lock (_infoService.FenverexInfo)
            {
                bUseFeeding = _infoService.FenverexInfo.UseFeeding;
                feedingTeam = _infoService.FenverexInfo.FeedingTeam;
            }
        }

        public void GetGameState(out enumVolleyballGameState gameState)
        {
            lock (_infoService.FenverexInfo)
            {
                gameState = _infoService.FenverexInfo.VolleyballGameState;
            }
        }

        public void GetGoalkeeperUsage(out enumGoalkeeperUsage goalkeeperUsage)
        {
            lock (_infoService.FenverexInfo)
            {
                goalkeeperUsage = _infoService.FenverexInfo.GoalkeeperUsage;
            }
        }


        /// <summary>
        /// Elapsed seconds since NonStopPlayStartTime. It is 0 when the game is stopped or no start
        /// has been recorded. Unlike the other currTime methods, a non-positive currTime falls back
        /// to DateTime.Now. For example, a start 90 s before currTime gives 90.
        /// </summary>
        public void GetNonStopPlayTime(long currTime, out double nonStopPlayTimeInSec)
        {
            nonStopPlayTimeInSec = 0;
            lock (_infoService.FenverexInfo)
            {
                if (_infoService.FenverexInfo.IsRunning &&
                    _infoService.FenverexInfo.NonStopPlayStartTime > DateTime.MinValue)
                {
                    if (currTime > 0)
                        nonStopPlayTimeInSec = (currTime - _infoService.FenverexInfo.NonStopPlayStartTime.Ticks) / (double)TimeSpan.TicksPerSecond;
                    else
                        nonStopPlayTimeInSec = (DateTime.Now.Ticks - _infoService.FenverexInfo.NonStopPlayStartTime.Ticks) / (double)TimeSpan.TicksPerSecond;
                }
            }
        }
    }
}
