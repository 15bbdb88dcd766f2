/*
 * One round of a competition as built by Competition.LoadRound and LoadFinale. WDSF_Name is the
 * round key shared with Competitor.Results and LastRound ("1", "R", "2"..., "F"); Couples holds,
 * for each dance, the groups of competitors that danced it.
 */
namespace TPSModel
{
    using System;
    using System.Collections.Generic;

    using TPSModel.Enumerations;

    public class Round
    {
        public Guid Id { get; set; }

        public string Title { get; set; }

        public RoundType Type { get; set; }

        public Competition Competition { get; set; }

        public string WDSF_Name { get; set; }

        public List<Competitor> Qualified { get; set; }

        public Dictionary<string, List<List<Competitor>>> Couples { get; set; }

        public List<string> Dances { get; set; }
    }
}
