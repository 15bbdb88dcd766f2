/*
 * Example of the TPSModel library: loads a tournament folder and prints its competitions with
 * their rounds and competitors. Given a couple id, it checks that couple in: the couple is set to
 * Dancing in every competition where it starts, and those start lists are saved.
 * Usage: TPSModelExample <tournament folder> <inf folder> [couple id]
 */
namespace TPSModelExample
{
    using System;
    using System.IO;
    using System.Linq;

    using TPSModel;
    using TPSModel.Enumerations;

    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: TPSModelExample <tournament folder> <inf folder> [couple id]");
                return 1;
            }

            var model = new Model(args[0], Path.GetTempPath(), args[1]);
            foreach (var comp in model.Competitions)
            {
                Console.WriteLine(string.Format("{0} {1}: {2}, {3}, {4}, state {5}, WDSF id {6}, check-in {7}",
                    comp.Id, comp.Title, comp.Type, comp.AgeGroup, comp.StartClass, comp.State, comp.WDSF_Id, comp.CheckinAllowed));
                foreach (var round in comp.Rounds)
                {
                    Console.WriteLine(string.Format("  round {0}: {1} qualified", round.WDSF_Name, round.Qualified.Count));
                }

                foreach (var competitor in comp.Couples.OrderBy(c => c.Number))
                {
                    var marks = competitor.Results == null
                                    ? ""
                                    : string.Join(" ", competitor.Results.Select(r => string.Format("{0}:{1}", r.Key, r.Value.Count)));
                    Console.WriteLine(string.Format("  {0} {1} ({2}) place {3}, last round {4}, {5}, marks {6}",
                        competitor.Number, competitor.Couple.NiceName, competitor.Couple.MinID, competitor.PlaceFrom, competitor.LastRound, competitor.State, marks));
                }
            }

            if (args.Length > 2)
            {
                var couple = model.Couples.Single(c => c.Id == int.Parse(args[2]));
                foreach (var entry in new CheckinCompetitionList(model.Competitions, couple).Where(e => e.Competitor != null))
                {
                    entry.Competitor.State = CoupleState.Dancing;
                    entry.Competition.SaveStartList();
                    Console.WriteLine(string.Format("{0} checked in for {1}", couple.NiceName, entry.Competition.Title));
                }
            }

            return 0;
        }
    }
}
