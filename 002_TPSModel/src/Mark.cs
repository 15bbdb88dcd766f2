/*
 * One judge's mark for one dance, as created by Competitor.SetMarks, which fills only Judge, Dance
 * and Value.
 */
namespace TPSModel
{
    public class Mark
    {
        public Offical Judge { get; set; }

        public int Value { get; set; }

        public string Dance { get; set; }

        public double MarkA { get; set; }

        public double MarkB { get; set; }

        public double MarkC { get; set; }

        public double MarkD { get; set; }

        public double MarkE { get; set; }
    }
}
