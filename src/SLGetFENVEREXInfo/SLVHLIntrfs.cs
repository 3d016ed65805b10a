/*
 * Declares COM interfaces, each with a fixed GUID and deriving directly from IUnknown, for
 * querying match data: play and period time, penalties, addition time, non-stop play time,
 * shootouts, extra clocks, volleyball state, period names, back timer, fouls and timeouts, plus a
 * pair of service start and stop calls. Values come back through out parameters, except that
 * period names go into a caller-supplied dictionary. Several methods take a long currTime next to
 * their other arguments.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SLGetFENVEREXInfoNS
{
    /// <summary>
    /// With InterfaceIsIUnknown, the COM method slots follow declaration order, so reordering,
    /// inserting or removing methods, or changing a GUID, breaks clients already built against
    /// these interfaces.
    /// </summary>
    [Guid("F5AE0F54-C917-4eac-B6F9-095A7204A74E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLVHLSportPenaltyTime2
    {
        /// <summary>
        /// Has the same outputs as GetPenaltyTimeInfo on ISLVHLSportPenaltyTime, plus a leading
        /// currTime.
        /// </summary>
        void GetPenaltyTimeInfoExt(
            long currTime,
            uint dwIndex,
            out int bOwnTeam,
            out int pnPlayerNumber,
            out double pfRestPenaltyTime);
    }

    [Guid("9F954F44-813C-4605-8ABE-A0E36DB18D29")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLVHLSportAdditionTime
    {
        void IsAdditionTime(out bool bAdditionTime);
        void GetAdditionTime(long currTime, out double addTime, out double maxAdditionTime);
    }

    /// <summary>
    /// Сведения об используемых вратаря команд
    /// </summary>
    [Guid("5E8D2F10-32EA-4EAB-9E0E-46C5F3FE1D74")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLVHLSportGoalkeeperUsage
    {
        void GetGoalkeeperUsage(out enumGoalkeeperUsage goalkeeperUsage);
    }

    [Guid("AB9993C0-87FF-4457-AA17-11839FA56270")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLVHLSportTime
    {
        /// <summary>
        /// Flags such as pbPlaying and pbIsRunning come back as int here, while several later
        /// interfaces use bool.
        /// </summary>
        void GetAnyTime(out int pbPlaying, out double pfCurrentTimeInSec, out int pbIsRunning);
        void GetDescription(int nIndex, out string pstrInfo);
        void GetPlayTime(out uint pnPeriod, out double pfPlayTimeInSec, out int pbIsRunning);
    }

    [Guid("75AC1273-1108-4268-B71F-83E6F07975A7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLVHLSportTime2
    {
        /// <summary>
        /// Returns the same outputs as GetPlayTime, with currTime added as the first argument.
        /// </summary>
        void GetPlayTimeExt(long currTime, out uint pnPeriod, out double pfPlayTimeInSec, out int pbIsRunning);
    }

    /// <summary>
    /// Поддержка времени без остановки игры
    /// </summary>
    [Guid("B4F00993-3CE2-4BD9-A584-909D7705AF44")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLVHLSportNonStopPlayTime
    {
        void GetNonStopPlayTime(
            long currTime,
            out double nonStopPlayTimeInSec);
    }

    [Guid("9198CBFE-B29A-4841-B578-299E42DFA54A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLVHLSportPenaltyTime
    {
        void GetPenaltyCount(out uint pdwCnt);

        void GetPenaltyTimeInfo(
            uint dwIndex,
            out int bOwnTeam,
            out int pnPlayerNumber,
            out double pfRestPenaltyTime);
    }

    /// <summary>
    /// Сведения о текущих буллитах
    /// </summary>
    [Guid("CF05A5D6-CB32-4BD8-B94C-14DD26D4753C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLVHLSportShootouts
    {
        void IsShootouts(out bool bShootouts);

        void GetMaxShootoutsCount(
            out uint count);

        /// <summary>
        /// ShootoutState is the same enum that the WCF contract carries, so Hit, Miss and Init
        /// match on both sides.
        /// </summary>
        void GetShootoutState(
            uint team,
            uint index,
            out ShootoutState state);
    }

    [Guid("A5F38B06-7545-4aae-8DA5-565E1A538960")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLVHLSportTimeExt
    {
        void GetTimeCount(out int timeCount);
        void GetTime(int timeInd, long currTime, out double timeInSec, out int isReverseTime, out int isRunning, out int isShow);
        void GetTimeName(int timeInd, out string name);
        void GetTimeRange(int timeInd, out double minInSec, out double maxInSec);
        /// <summary>
        /// Returns the period number together with its minimum and maximum period time in one call.
        /// </summary>
        void GetPeriod(out uint period, out double minPeriodTime, out double maxPeriodTime);
    }

    /// <summary>
    /// Сведения об игре в волейбол
    /// </summary>
    [Guid("EF82066E-7C3F-40FD-ADB1-D6FF621D0FD7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLVHLSportVolleyball
    {
        void GetFeedingTeam(
            out bool bUseFeeding,
            out int feedingTeam
            );
        /// <summary>
        /// Uses enumVolleyballGameState, the same enum that the data contract carries.
        /// </summary>
        void GetGameState(
            out enumVolleyballGameState gameState);
    }

    /// <summary>
    /// Support different periods display names
    /// </summary>
    [Guid("F0247610-3735-4d90-8588-31364765545C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLVHLSportTime3
    {
        /// <summary>
        /// periodNames is passed in rather than out, so the caller creates the dictionary and the
        /// callee works on that instance.
        /// </summary>
        void GetPeriodNames(
            Dictionary<String, String> periodNames,
            out uint period
        );
    }

    /// <summary>
    /// Настройки задних таймеров
    /// </summary>
    [Guid("619C668E-800E-4e85-A0C7-4D3BCAE7C0D6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLVHLSportTime4
    {
        void GetBackTimerInfo(out bool bHideZero, out double restBackTimerTime);
    }

    /// <summary>
    /// Общие настройки времени (сведения о фолах/таймаутах)
    /// </summary>
    [Guid("D049F381-B88D-4f16-B20E-4709533D70A9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLVHLSportTime5
    {
        void GetTeamFouls(out int team1FoulsCount, out int team2FoulsCount);
        void GetTeamTimeouts(out int team1TimeoutsCount, out int team2TimeoutsCount);
        void GetTeamTimeoutsMax(out int teamTimeoutsMax);
    }

    [Guid("46B96155-7B8C-4949-9694-BB2B050CCB58")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLGetFENVEREXInfo
    {
        void InitService();
        void ReleaseService();
    }
}
