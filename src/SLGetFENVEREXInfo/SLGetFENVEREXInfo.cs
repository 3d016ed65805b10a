/*
 * Defines the enums that travel inside the service's data contract: one result per shootout
 * attempt, which team's goalkeeper is pulled or replaced, and the volleyball game state. Each
 * member has EnumMember, so the data-contract serializer writes it by name.
 */
using System.ServiceModel;
using System.Runtime.Serialization;

namespace SLGetFENVEREXInfoNS
{
    [DataContract]
    public enum ShootoutState
    {
        [EnumMember]
        Hit,
        [EnumMember]
        Miss,
        /// <summary>
        /// Init is the value that every shootout slot gets in the service constructor, before any
        /// client update arrives.
        /// </summary>
        [EnumMember]
        Init,
    }


    [DataContract]
    public enum enumGoalkeeperUsage
    {
        [EnumMember]
        Normal,
        [EnumMember]
        Team1EmptyNet,
        [EnumMember]
        Team2EmptyNet,
        [EnumMember]
        Team1DelayedPenalty,
        [EnumMember]
        Team2DelayedPenalty
    }


    [DataContract]
    public enum enumVolleyballGameState
    {
        [EnumMember]
        Normal,
        [EnumMember]
        Team1SetPoint,
        [EnumMember]
        Team2SetPoint,
        [EnumMember]
        Team1MatchPoint,
        [EnumMember]
        Team2MatchPoint,
        [EnumMember]
        Team1Timeout,
        [EnumMember]
        Team2Timeout,
        [EnumMember]
        TechnicalTimeout,
        [EnumMember]
        ChallengeSystem
    }
}
