/*
 * One official of the tournament read from a row of Fu.dat: sign; first name; last name; club;
 * MIN. An empty MIN gives 0, which the transmitter takes as "not yet looked up".
 */
namespace TPSModel
{
    public class Offical
    {
        public string Sign { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Name
        {
            get { return FirstName + " " + LastName; }
        }

        public string Club { get; set; }

        public int MIN { get; set; }

        public Offical(string data)
        {
            var splits = Model.TPSSplitter(data);
            this.Sign = splits[0];
            this.FirstName = splits[1];
            this.LastName = splits[2];
            this.Club = splits[3];
            this.MIN = splits[4] != "" ? int.Parse(splits[4]) : 0;
        }
    }
}
