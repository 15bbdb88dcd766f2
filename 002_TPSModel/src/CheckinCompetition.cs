/*
 * Pairs one couple with each given competition so check-in can select competitions, keeping the
 * couple's start-list entry in each one where it has one.
 */
namespace TPSModel
{
    using System.Collections.Generic;
    using System.Linq;

    public class CheckinCompetition
    {
        private bool _selected;

        public Competition Competition { get; set; }

        public Competitor Competitor { get; set; }

        public bool Selected
        {
            get { return _selected; }
            set { _selected = value; }
        }
    }

    public class CheckinCompetitionList : List<CheckinCompetition>
    {
        public CheckinCompetitionList(IEnumerable<Competition> list, Couple couple)
        {
            foreach (var o in list)
            {
                // Competitor is null when the couple is not in that competition's Couples, and
                // SingleOrDefault throws if it appears there twice.
                var competitor = o.Couples.SingleOrDefault(c => c.Couple.Id == couple.Id);
                Add(new CheckinCompetition { Competition = o, Selected = false, Competitor = competitor });
            }
        }
    }
}
