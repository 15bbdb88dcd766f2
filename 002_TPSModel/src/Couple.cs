/*
 * Holds a couple's names, country and member numbers read from one couple row, plus the
 * competitions whose start lists contain it. The row constructor reads fields 0, 2 to 5, 7 and,
 * when present, 11; MinID joins and splits the two member numbers with an underscore.
 */
namespace TPSModel
{
    using System.Collections.Generic;

    public class Couple
    {
        public int Id { get; set; }

        public string FirstNameHe { get; set; }

        public string LastNameHe { get; set; }

        public string MINMan { get; set; }

        public string FirstNameShe { get; set; }

        public string LastNameShe { get; set; }

        public string MINWoman { get; set; }

        public string Country { get; set; }

        public List<Competition> Competitions { get; set; }

        public string MinID
        {
            get
            {
                return MINMan + "_" + MINWoman;
            }

            // Splits on '_': "12_34" sets "12" and "34", and any parts after the second are
            // dropped; without '_' the whole value goes to the man and the woman's number is
            // empty.
            set
            {
                if (value.Contains("_"))
                {
                    var values = value.Split(new[] { '_' });
                    MINMan = values[0];
                    MINWoman = values[1];
                }
                else
                {
                    MINMan = value;
                    MINWoman = "";
                }
            }
        }

        public string WDSFID { get; set; }

        public string NiceName
        {
            get { return FirstNameHe + " " + LastNameHe + " - " + FirstNameShe + " " + LastNameShe; }
        }

        public Couple(string data)
        {
            var splits = Model.TPSSplitter(data);
            this.Id = int.Parse(splits[0]);
            this.FirstNameHe = splits[2];
            this.LastNameHe = splits[3];
            this.FirstNameShe = splits[4];
            this.LastNameShe = splits[5];
            this.Country = splits[7];
            this.MinID = splits.Length > 11 ? splits[11] : "";

            this.Competitions = new List<Competition>();
        }

        public Couple()
        {
            this.Competitions = new List<Competition>();
        }

        /// <summary>
        /// Copies Id, names and country only; member numbers, WDSF id and competitions are not
        /// copied, and Competitions starts empty.
        /// </summary>
        public Couple Clone()
        {
            return new Couple
                       {
                           FirstNameHe = this.FirstNameHe,
                           LastNameHe = this.LastNameHe,
                           FirstNameShe = this.FirstNameShe,
                           LastNameShe = this.LastNameShe,
                           Country = this.Country,
                           Id = this.Id
                       };
        }
    }
}
