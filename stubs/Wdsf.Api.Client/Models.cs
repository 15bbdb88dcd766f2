/*
 * Stand-in for the WDSF API client library (see Client.cs): the records of the results service
 * with the members that the transmitter reads and sets. List members are never null.
 */
namespace Wdsf.Api.Client.Models
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class CompetitionDetail
    {
        public int Id { get; set; }

        public string Status { get; set; }

        public string CompetitionType { get; set; }

        public string AgeClass { get; set; }

        public string Discipline { get; set; }

        public string Division { get; set; }

        public string Location { get; set; }

        public string Country { get; set; }

        public DateTime Date { get; set; }
    }

    public class Person
    {
        public int Min { get; set; }

        public string Name { get; set; }

        public string Country { get; set; }

        public string AgeGroup { get; set; }

        public string ActiveCoupleId { get; set; }
    }

    public class CoupleDetail
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Country { get; set; }

        public string Division { get; set; }

        public string AgeGroup { get; set; }

        public string Status { get; set; }

        public int ManMin { get; set; }

        public bool ManMinSpecified { get; set; }

        public int WomanMin { get; set; }

        public bool WomanMinSpecified { get; set; }
    }

    public class Official
    {
        public int Id { get; set; }
    }

    public class OfficialDetail
    {
        public int Id { get; set; }

        public int CompetitionId { get; set; }

        public int Min { get; set; }

        public string Person { get; set; }

        public string Nationality { get; set; }

        public string AdjudicatorChar { get; set; }

        public string Task { get; set; }
    }

    public class ParticipantCouple
    {
        public int Id { get; set; }
    }

    public class ParticipantCoupleDetail
    {
        public ParticipantCoupleDetail()
        {
            Rounds = new List<Round>();
        }

        public int Id { get; set; }

        public int CompetitionId { get; set; }

        public string CoupleId { get; set; }

        public string Name { get; set; }

        public int StartNumber { get; set; }

        public string Status { get; set; }

        public string Rank { get; set; }

        public List<Round> Rounds { get; set; }
    }

    public class Round
    {
        public Round()
        {
            Dances = new List<Dance>();
        }

        public string Name { get; set; }

        public List<Dance> Dances { get; set; }
    }

    public class Dance
    {
        public Dance()
        {
            Scores = new List<Score>();
        }

        public string Name { get; set; }

        public List<Score> Scores { get; set; }
    }

    /// <summary>
    /// One judge's score for a couple in one dance: a mark (cross) in a qualification round or a
    /// place in the final.
    /// </summary>
    [XmlInclude(typeof(MarkScore))]
    [XmlInclude(typeof(FinalScore))]
    public abstract class Score
    {
        public int OfficialId { get; set; }
    }

    public class MarkScore : Score
    {
        public bool IsSet { get; set; }

        public bool IsSetSpecified { get; set; }
    }

    public class FinalScore : Score
    {
        public int Rank { get; set; }
    }
}
