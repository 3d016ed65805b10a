/*
 * Hosts a single-instance WCF endpoint over net.tcp that receives FenverexInfo updates and merges
 * them into one shared FenverexInfo object, which local code reads through the FenverexInfo
 * property and the penalty helpers. Init reads the address from the registry and opens the host,
 * and Release closes or aborts it. SetFENVEREXParams runs under a lock on the shared object and
 * copies plain fields outright. For clocks it keeps the stored value and timestamp unless the
 * incoming value drifts past a small tolerance from what the stored pair predicts. A six-slot
 * timestamp array runs parallel to the six penalty slots.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.ServiceModel;

namespace SLGetFENVEREXInfoNS
{
    /// <summary>
    /// With one instance and ConcurrencyMode.Multiple, concurrent calls reach this same object on
    /// different threads, which is why each update takes the lock on m_fenverexInfo.
    /// UseSynchronizationContext = false keeps calls off any synchronization context that was
    /// current when the host was created.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class SLGetFENVEREXInfoService: ISLGetFENVEREXInfoService
    {
        /// <summary>
        /// Returns the live shared object, not a copy; SetFENVEREXParams changes its fields in
        /// place while holding a lock on this same instance.
        /// </summary>
        public FenverexInfo FenverexInfo
        {
            get { return m_fenverexInfo; }
        }

        /// <summary>
        /// Timestamp of the last resync of penalty slot nIndex, paired with Penalties[nIndex].Time;
        /// valid indexes are 0 to 5, and any other index throws IndexOutOfRangeException.
        /// </summary>
        public DateTime LastPenUpdateTime(int nIndex)
        {
            return m_lastPenUpdateTime[nIndex];
        }

        /// <summary>
        /// This object is also the lock object for every update, so replacing it with a new
        /// instance would let concurrent updates take different locks.
        /// </summary>
        private FenverexInfo m_fenverexInfo = new FenverexInfo();
        /// <summary>
        /// One stamp per penalty slot, recording when that slot's Time was last taken from a
        /// client, so the remaining time can be extrapolated from it.
        /// </summary>
        private DateTime[] m_lastPenUpdateTime = new DateTime[6];

        /// <summary>
        /// Sets up six penalty slots and five Init shootout entries per team. The update loops copy
        /// into these fixed arrays and never resize them, so longer incoming arrays are cut to
        /// these lengths.
        /// </summary>
        public SLGetFENVEREXInfoService()
        {
            lock (m_fenverexInfo)
            {
                m_fenverexInfo.Penalties = new PenaltyInfo[6] { new PenaltyInfo(), new PenaltyInfo(), new PenaltyInfo(), new PenaltyInfo(), new PenaltyInfo(), new PenaltyInfo() };
                m_fenverexInfo.PenaltyCount = 0;
                m_fenverexInfo.MinPenaltyTime = 0;
                m_fenverexInfo.Team1Shootouts = new ShootoutState[5] { ShootoutState.Init, ShootoutState.Init, ShootoutState.Init, ShootoutState.Init, ShootoutState.Init };
                m_fenverexInfo.Team2Shootouts = new ShootoutState[5] { ShootoutState.Init, ShootoutState.Init, ShootoutState.Init, ShootoutState.Init, ShootoutState.Init };
                m_fenverexInfo.IsShootouts = false;
                m_fenverexInfo.PeriodNames = new Dictionary<String, String>();
                m_fenverexInfo.MinBackTimerTime = 0;
                m_fenverexInfo.HideZero = false;
                m_fenverexInfo.IsAdditionTime = false;
                m_fenverexInfo.IsStopTimeDuringAdditionTime = true;
                m_fenverexInfo.MaxAdditionTime = 2;
                m_fenverexInfo.Team1FoulsCount = 0;
                m_fenverexInfo.Team2FoulsCount = 0;
                m_fenverexInfo.Team1TimeoutsCount = 0;
                m_fenverexInfo.Team2TimeoutsCount = 0;
                m_fenverexInfo.TeamTimoutsCountMax = 5;
                m_fenverexInfo.FeedingTeam = 1;
                m_fenverexInfo.UseFeeding = true;
                m_fenverexInfo.VolleyballGameState = enumVolleyballGameState.Normal;
                m_fenverexInfo.GoalkeeperUsage = enumGoalkeeperUsage.Normal;
                m_fenverexInfo.NonStopPlayStartTime = DateTime.MinValue;
            }
        }

        /// <summary>
        /// A second call returns at once while the flag is set. Only a successful Open sets the
        /// flag, so if Open throws the flag stays false and a later call builds a new host.
        /// </summary>
        public void Init()
        {
            if (m_bInitialized)
            {
                return;
            }

            // Default host:port, used when the registry gives nothing usable.
            String strPort = "localhost:41041";

            try
            {
                // Opens or creates the per-user key and reads the host:port string from its NetTCP
                // value; a missing or empty value is replaced by the default and written back, so
                // the key then shows the address in use.
                using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey("Software\\PrivaDor-NSK\\SLGetFENVEREXInfo"))
                {
                    strPort = regKey.GetValue("NetTCP") as String;

                    if (String.IsNullOrEmpty(strPort))
                    {
                        strPort = "localhost:41041";
                        regKey.SetValue("NetTCP", strPort, RegistryValueKind.String);
                    }
                }
            }
            catch
            {
                // Any registry exception, such as denied access, falls back to the default address
                // instead of stopping Init.
                strPort = "localhost:41041";
            }

            strPort = $"net.tcp://{strPort}";

            Uri[] baseAddresses = { new Uri(strPort) };

            // The host wraps this existing instance, which InstanceContextMode.Single allows, so
            // WCF calls and local readers share one object.
            m_serviceHost = new ServiceHost(this, baseAddresses);

            // Transport security is off, so a client must use a binding with the same security
            // mode. MaxBufferSize is kept equal to MaxReceivedMessageSize, as buffered transfer
            // requires.
            NetTcpBinding binding = new NetTcpBinding();
            binding.Security.Mode = SecurityMode.None;
            binding.ReaderQuotas.MaxStringContentLength = 1000000;
            binding.MaxReceivedMessageSize = 1000000;
            binding.MaxBufferSize = 1000000;

            m_serviceHost.AddServiceEndpoint(typeof(ISLGetFENVEREXInfoService), binding, strPort);

            m_serviceHost.Open();

            m_bInitialized = true;
        }

        /// <summary>
        /// Close is used in states where an orderly shutdown can proceed, and Closed or Faulted
        /// hosts are aborted instead, because Close on a faulted communication object throws. The
        /// host reference is kept, and a later Init builds a fresh one.
        /// </summary>
        public void Release()
        {
            if (m_serviceHost == null)
                return;

            switch (m_serviceHost.State)
            {
                case CommunicationState.Created:
                case CommunicationState.Opening:
                case CommunicationState.Opened:
                case CommunicationState.Closing:
                    m_serviceHost.Close();
                    break;

                case CommunicationState.Closed:
                case CommunicationState.Faulted:
                default:
                    m_serviceHost.Abort();
                    break;
            }

            m_bInitialized = false;
        }

        /// <summary>
        /// Searches all six slots, not just the first PenaltyCount, and returns the first slot
        /// whose PenaltyID equals id, or null when none matches. Slots past PenaltyCount keep
        /// whatever an earlier update left there, so they can still match.
        /// </summary>
        public void GetPenaltyById(int id, out PenaltyInfo penaltyInfo)
        {
            penaltyInfo = null;
            foreach (PenaltyInfo penalty in m_fenverexInfo.Penalties)
            {
                if (penalty.PenaltyID == id)
                {
                    penaltyInfo = penalty;
                    break;
                }
            }
        }

        /// <summary>
        /// A null argument throws before the lock is taken. Everything after it runs under the lock
        /// on the shared object, so two concurrent pushes are merged one after the other.
        /// </summary>
        public void SetFENVEREXParams(FenverexInfo fenverexInfo)
        {
            if (fenverexInfo == null)
            {
                throw new ArgumentNullException();
            }

            lock (m_fenverexInfo)
            {
                // All change flags are computed before any field is copied, because they compare
                // old stored values with incoming ones. A switch between running and stopped, or a
                // period change, forces every clock to resync.
                bool bForceTimeUpdate = (m_fenverexInfo.IsRunning != fenverexInfo.IsRunning) ||
                    (m_fenverexInfo.Period != fenverexInfo.Period);
                bool bForcePenUpdate = (m_fenverexInfo.PenaltyCount != fenverexInfo.PenaltyCount);

                // Extrapolates the stored main clock to the incoming timestamp, counting down when
                // IsReverseTime. Example: stored 600 s in reverse with an incoming stamp 5 s later
                // gives 595; an incoming 594.9 is within 0.2 s, so the stored pair stays.
                double dCurTime = (m_fenverexInfo.IsReverseTime) ?
                    (m_fenverexInfo.Time - (fenverexInfo.LastUpdateTime.Ticks - m_fenverexInfo.LastUpdateTime.Ticks) / (double)TimeSpan.TicksPerSecond) :
                    (m_fenverexInfo.Time + (fenverexInfo.LastUpdateTime.Ticks - m_fenverexInfo.LastUpdateTime.Ticks) / (double)TimeSpan.TicksPerSecond);

                // Back timer check: stored BackTimerTime minus the seconds between the two back
                // timer stamps, compared with the incoming value with a 0.2 s tolerance.
                bool bNeedTimeUpdate = (Math.Abs(m_fenverexInfo.BackTimerTime - ((fenverexInfo.BackTimerLastUpdateTime.Ticks - m_fenverexInfo.BackTimerLastUpdateTime.Ticks) / (double)TimeSpan.TicksPerSecond) - fenverexInfo.BackTimerTime) > 0.2f);
                // Addition time counts up: the stored value plus the elapsed seconds between
                // stamps, compared with the incoming value within 0.2 s.
                bool bNeedAddTimeUdate = Math.Abs(m_fenverexInfo.AdditionTime + (fenverexInfo.AdditionTimeLastUpdateTime.Ticks - m_fenverexInfo.AdditionTimeLastUpdateTime.Ticks) / (double)TimeSpan.TicksPerSecond - fenverexInfo.AdditionTime) > 0.2f;
                bool bAddTimStateUpdate = (m_fenverexInfo.IsAdditionTime != fenverexInfo.IsAdditionTime);
                // A running clock uses the extrapolated value with a 0.2 s tolerance. A stopped
                // clock is compared directly within 0.01 s, so nearly any edit made while stopped
                // is accepted.
                bool bNeedRunningTimeUpdate = fenverexInfo.IsRunning ? (Math.Abs(dCurTime - fenverexInfo.Time) > 0.2f) : (Math.Abs(m_fenverexInfo.Time - fenverexInfo.Time) > 0.01f);

                // A stored Time of zero always takes the incoming value and timestamp.
                if (bNeedRunningTimeUpdate || bForceTimeUpdate || (m_fenverexInfo.Time == 0))
                {
                    m_fenverexInfo.Time = fenverexInfo.Time;
                    m_fenverexInfo.LastUpdateTime = fenverexInfo.LastUpdateTime;
                }

                m_fenverexInfo.NonStopPlayStartTime = fenverexInfo.NonStopPlayStartTime;

                // Here Time == 0 tests the main time after the step above, whether it was kept or
                // just copied.
                if (bNeedTimeUpdate || bForceTimeUpdate || (m_fenverexInfo.Time == 0))
                {
                    m_fenverexInfo.BackTimerTime = fenverexInfo.BackTimerTime;
                    m_fenverexInfo.BackTimerLastUpdateTime = fenverexInfo.BackTimerLastUpdateTime;
                }

                // Entering or leaving addition time also resyncs its value and stamp.
                if (bNeedAddTimeUdate || bForceTimeUpdate || bAddTimStateUpdate)
                {
                    m_fenverexInfo.AdditionTime = fenverexInfo.AdditionTime;
                    m_fenverexInfo.AdditionTimeLastUpdateTime = fenverexInfo.AdditionTimeLastUpdateTime;
                }

                m_fenverexInfo.IsRunning = fenverexInfo.IsRunning;
                m_fenverexInfo.Period = fenverexInfo.Period;
                // The count is stored before the penalty loop because that loop reads the stored
                // count as its bound.
                m_fenverexInfo.PenaltyCount = fenverexInfo.PenaltyCount;
                m_fenverexInfo.PeriodName = fenverexInfo.PeriodName;
                m_fenverexInfo.PeriodShortName = fenverexInfo.PeriodShortName;
                m_fenverexInfo.IsReverseTime = fenverexInfo.IsReverseTime;
                m_fenverexInfo.MaxPeriodTime = fenverexInfo.MaxPeriodTime;
                m_fenverexInfo.MinPeriodTime = fenverexInfo.MinPeriodTime;
                m_fenverexInfo.MaxPenaltyTime = fenverexInfo.MaxPenaltyTime;
                m_fenverexInfo.MinPenaltyTime = fenverexInfo.MinPenaltyTime;
                m_fenverexInfo.MinBackTimerTime = fenverexInfo.MinBackTimerTime;
                m_fenverexInfo.HideZero = fenverexInfo.HideZero;
                m_fenverexInfo.IsAdditionTime = fenverexInfo.IsAdditionTime;
                m_fenverexInfo.MaxAdditionTime = fenverexInfo.MaxAdditionTime;
                m_fenverexInfo.IsStopTimeDuringAdditionTime = fenverexInfo.IsStopTimeDuringAdditionTime;
                m_fenverexInfo.Team1FoulsCount = fenverexInfo.Team1FoulsCount;
                m_fenverexInfo.Team2FoulsCount = fenverexInfo.Team2FoulsCount;
                m_fenverexInfo.Team1TimeoutsCount = fenverexInfo.Team1TimeoutsCount;
                m_fenverexInfo.Team2TimeoutsCount = fenverexInfo.Team2TimeoutsCount;
                m_fenverexInfo.TeamTimoutsCountMax = fenverexInfo.TeamTimoutsCountMax;
                m_fenverexInfo.FeedingTeam = fenverexInfo.FeedingTeam;
                m_fenverexInfo.UseFeeding = fenverexInfo.UseFeeding;
                m_fenverexInfo.VolleyballGameState = fenverexInfo.VolleyballGameState;
                m_fenverexInfo.GoalkeeperUsage = fenverexInfo.GoalkeeperUsage;

                // по умолчанию самая свежая информация
                if (bNeedRunningTimeUpdate || bForceTimeUpdate || bForcePenUpdate)
                {
                    // When the main clock resyncs or the penalty count changes, every slot stamp
                    // moves to the incoming LastUpdateTime, matching the times copied in the loop
                    // below.
                    for (int i = 0; i < m_lastPenUpdateTime.Length; ++i)
                    {
                        m_lastPenUpdateTime[i] = fenverexInfo.LastUpdateTime;
                    }
                }

                if (fenverexInfo.Penalties != null)
                {
                    // Bounded by the new PenaltyCount and by both array lengths, so at most six
                    // slots update and slots past the count are left untouched.
                    for (int i = 0;
                        i < m_fenverexInfo.PenaltyCount && i < fenverexInfo.Penalties.Length && i < m_fenverexInfo.Penalties.Length;
                        ++i)
                    {
                        m_fenverexInfo.Penalties[i].IsOwn = fenverexInfo.Penalties[i].IsOwn;
                        m_fenverexInfo.Penalties[i].PenaltyID = fenverexInfo.Penalties[i].PenaltyID;
                        m_fenverexInfo.Penalties[i].PlayerNumber = fenverexInfo.Penalties[i].PlayerNumber;

                        // On a forced update, or when the incoming penalty is at zero, the time is
                        // copied directly and the slot stamp is left as it is.
                        if (bNeedRunningTimeUpdate || bForceTimeUpdate || bForcePenUpdate || fenverexInfo.Penalties[i].Time == 0)
                        {
                            m_fenverexInfo.Penalties[i].Time = fenverexInfo.Penalties[i].Time;
                        }
                        else
                        {
                            // Penalties always count down from the slot's own stamp, and a drift
                            // over 0.5 s resyncs both value and stamp. Example: stored 120 s with
                            // a stamp 10 s old gives 110; an incoming 109.7 keeps the stored pair,
                            // while an incoming 105 replaces it.
                            double dCurPenTime = m_fenverexInfo.Penalties[i].Time - (fenverexInfo.LastUpdateTime.Ticks - m_lastPenUpdateTime[i].Ticks) / (double)TimeSpan.TicksPerSecond;

                            if (Math.Abs(dCurPenTime - fenverexInfo.Penalties[i].Time) > 0.5)
                            {
                                m_fenverexInfo.Penalties[i].Time = fenverexInfo.Penalties[i].Time;
                                m_lastPenUpdateTime[i] = fenverexInfo.LastUpdateTime;
                            }
                        }
                    }
                }

                m_fenverexInfo.IsShootouts = fenverexInfo.IsShootouts;

                if (fenverexInfo.Team1Shootouts != null)
                {
                    // Copies element by element up to the shorter array: entries past five are
                    // dropped, and a shorter incoming array leaves the remaining stored entries
                    // unchanged.
                    for (int i = 0; i < m_fenverexInfo.Team1Shootouts.Length && i < fenverexInfo.Team1Shootouts.Length; ++i)
                    {
                        m_fenverexInfo.Team1Shootouts[i] = fenverexInfo.Team1Shootouts[i];
                    }
                }

                if (fenverexInfo.Team2Shootouts != null)
                {
                    for (int i = 0; i < m_fenverexInfo.Team2Shootouts.Length && i < fenverexInfo.Team2Shootouts.Length; ++i)
                    {
                        m_fenverexInfo.Team2Shootouts[i] = fenverexInfo.Team2Shootouts[i];
                    }
                }

                m_fenverexInfo.GoalkeeperUsage = fenverexInfo.GoalkeeperUsage;

                // Period names are rebuilt from scratch on each update, and a null incoming map
                // leaves them empty.
                m_fenverexInfo.PeriodNames.Clear();

                if (fenverexInfo.PeriodNames != null)
                {
                    foreach (var pair in fenverexInfo.PeriodNames)
                    {
                        m_fenverexInfo.PeriodNames.Add(pair.Key, pair.Value);
                    }
                }

                // A null Times array leaves the stored clocks as they are.
                if (fenverexInfo.Times != null)
                {
                    bool bForceAdditionalTimeUpdate = false;
                    // A change in size reallocates every entry and forces each one to take the
                    // incoming values, since the new entries have nothing to compare with.
                    if (m_fenverexInfo.Times == null || m_fenverexInfo.Times.Length != fenverexInfo.Times.Length)
                    {
                        m_fenverexInfo.Times = new TimeInfo[fenverexInfo.Times.Length];
                        for (int i = 0; i < fenverexInfo.Times.Length; ++i)
                        {
                            m_fenverexInfo.Times[i] = new TimeInfo();
                        }
                        bForceAdditionalTimeUpdate = true;
                    }

                    for (int i = 0; i < m_fenverexInfo.Times.Length; ++i)
                    {
                        // bForceTimeUpdate, dCurTime and bNeedTimeUpdate are reused here for each
                        // entry; their main-clock meaning is no longer needed after the copies
                        // above.
                        bForceTimeUpdate = (m_fenverexInfo.Times[i].IsRunning != fenverexInfo.Times[i].IsRunning);

                        if (fenverexInfo.Times[i].IsRunning)
                        {
                            // Extrapolates the same way as the main clock, using this entry's
                            // stored direction and timestamp.
                            dCurTime = m_fenverexInfo.Times[i].IsReverse ?
                                (m_fenverexInfo.Times[i].Time -
                                    (fenverexInfo.Times[i].LastUpdateTime.Ticks - m_fenverexInfo.Times[i].LastUpdateTime.Ticks) / (double)TimeSpan.TicksPerSecond) :
                                (m_fenverexInfo.Times[i].Time +
                                    (fenverexInfo.Times[i].LastUpdateTime.Ticks - m_fenverexInfo.Times[i].LastUpdateTime.Ticks) / (double)TimeSpan.TicksPerSecond);
                            bNeedTimeUpdate = Math.Abs(dCurTime - fenverexInfo.Times[i].Time) > 0.2f;
                        }
                        else
                        {
                            bNeedTimeUpdate = Math.Abs(fenverexInfo.Times[i].Time - m_fenverexInfo.Times[i].Time) > 0.2f;
                        }

                        // An entry named exactly Backtimer (case-sensitive) is always copied.
                        if (fenverexInfo.Times[i].Name == "Backtimer")
                        {
                            bForceTimeUpdate = true;
                        }

                        // An entry is also copied when the incoming value sits on the bound the
                        // clock counts away from: MinTime for a forward clock, MaxTime for a
                        // reverse one. The bounds and direction tested are still the stored ones,
                        // since they are updated only below.
                        if (bForceAdditionalTimeUpdate || bForceTimeUpdate || bNeedTimeUpdate || ((fenverexInfo.Times[i].Time == m_fenverexInfo.Times[i].MinTime) && (!m_fenverexInfo.Times[i].IsReverse)) || ((fenverexInfo.Times[i].Time == m_fenverexInfo.Times[i].MaxTime) && (m_fenverexInfo.Times[i].IsReverse)))
                        {
                            m_fenverexInfo.Times[i].Time = fenverexInfo.Times[i].Time;
                            m_fenverexInfo.Times[i].LastUpdateTime = fenverexInfo.Times[i].LastUpdateTime;
                        }

                        m_fenverexInfo.Times[i].IsReverse = fenverexInfo.Times[i].IsReverse;
                        m_fenverexInfo.Times[i].MinTime = fenverexInfo.Times[i].MinTime;
                        m_fenverexInfo.Times[i].MaxTime = fenverexInfo.Times[i].MaxTime;
                        m_fenverexInfo.Times[i].IsRunning = fenverexInfo.Times[i].IsRunning;
                        m_fenverexInfo.Times[i].IsShow = fenverexInfo.Times[i].IsShow;
                        m_fenverexInfo.Times[i].RangedTime = fenverexInfo.Times[i].RangedTime;

                        // The compare ignores case, so a name that differs only in letter case
                        // keeps the stored spelling.
                        if (String.Compare(m_fenverexInfo.Times[i].Name, fenverexInfo.Times[i].Name, true) != 0)
                        {
                            m_fenverexInfo.Times[i].Name = fenverexInfo.Times[i].Name;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set only after the host opens and cleared by Release; Init checks it to skip a second
        /// open.
        /// </summary>
        private bool m_bInitialized;
        private ServiceHost m_serviceHost;
    }
}
