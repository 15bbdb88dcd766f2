/*
 * Holds one couple's entry in one competition: start number, attendance state, placing, last round
 * reached and the marks read for each round. State raises PropertyChanged on change so check-in
 * views can update, and SetMarks fills Results from the competition's marking files, keyed by
 * round.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TPSModel.Enumerations;

namespace TPSModel
{
    public class Competitor : INotifyPropertyChanged
    {
        private CoupleState _state;

        public int Star { get; set; }

        public CoupleState State
        {
            get
            {
                return _state;
            }

            set
            {
                if (_state != value)
                {
                    _state = value;
                    RaiseEvent("State");
                }
            }
        }

        public Couple Couple { get; set; }

        public Competition Competition { get; set; }

        public object WDSFPartisipant { get; set; }

        public int Number { get; set; }

        public int PlaceFrom { get; set; }

        public int PlaceTo { get; set; }

        public string LastRound { get; set; }

        public double TotalMarking { get; set; }

        public string[] RawData { get; set; }

        public Dictionary<string, List<Mark>> Results { get; set; }

        /// <summary>
        /// Field 2 is the number of judge entries; entry i has the judge sign at field 3+3i and
        /// that judge's marks at 4+3i, split again by dance. A marks field that is a lone "" or "0"
        /// is skipped. For each of the competition's dances, "X" adds a mark of value 1 in any
        /// round, while an integer adds its value only in round "F"; marks "X", "", "X" in round
        /// "2" add two marks of 1.
        /// </summary>
        public void SetMarks(string data, string round)
        {
            // Results is created on first use and shared by all rounds, with one list per round
            // key.
            if (Results == null)
            {
                Results = new Dictionary<string, List<Mark>>();
            }

            var d = Model.TPSSplitter(data);

            var judgeCount = int.Parse(d[2]);
            for (int i = 0; i < judgeCount; i++)
            {
                var marks = Model.TPSSplitter(d[(i * 3) + 4]);
                if (marks.Length == 1)
                {
                    if (marks[0] == "" || marks[0] == "0")
                    {
                        continue;
                    }
                }

                var judgeSign = d[(i * 3) + 3];

                var judge = Model.Instance.Officals.SingleOrDefault(o => o.Sign == judgeSign);

                List<Mark> list;
                if (Results.ContainsKey(round))
                {
                    list = Results[round];
                }
                else
                {
                    list = new List<Mark>();
                    Results.Add(round, list);
                }

                for (int x = 0; x < Competition.Dances.Count; x++)
                {
                    if (marks.Length > x && marks[x] == "X")
                    {
                        list.Add(new Mark { Dance = Competition.Dances[x], Judge = judge, Value = 1 });
                    }
                    else
                    {
                        var v = 0;
                        if (marks.Length > x && int.TryParse(marks[x], out v) && round == "F")
                        {
                            list.Add(new Mark { Dance = Competition.Dances[x], Judge = judge, Value = v });
                        }
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaiseEvent(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
