/*
 * Loads one competition of the tournament from its numbered data files and writes its start list
 * back. The constructor takes a parsed competition row and keeps the raw type, age group, class
 * and section codes, which the display properties resolve through the lookup tables in
 * Model.Instance. LoadData then reads dances, officials, state, start list, markings, check-in
 * permissions and rounds in a fixed order, because rounds and markings look up the dances and
 * couples loaded before them. SaveStartList rewrites the start list from each competitor's raw
 * fields with the current attendance state and leaves a touch file beside it.
 */
namespace TPSModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;

    using TPSModel.Enumerations;

    public class Competition : INotifyPropertyChanged
    {
        /// <summary>
        /// Raw codes from the competition row, kept as read and turned into display text by the
        /// properties below.
        /// </summary>
        private string _type;

        private string _ageGroup;

        private string _startClass;

        private string _section;

        private bool _transmit;

        /// <summary>
        /// Folder holding the competition's data files; every file name is built from it plus the
        /// Id padded to four digits, so Id 12 gives names starting with 0012.
        /// </summary>
        private string _dataPath;

        public int Id { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Set by LoadState, for example to "3. Round", "Final" or "Finished"; LoadData compares it
        /// to decide whether to build the final round.
        /// </summary>
        public string State { get; set; }

        public string WDSF_Id { get; set; }

        /// <summary>
        /// Both flags are set by LoadAllowedState and stay false when the control file is absent.
        /// </summary>
        public bool CheckinAllowed { get; set; }

        public bool TPSAllowed { get; set; }

        /// <summary>
        /// Looks up the raw type code in Model.Instance.CompetitionTypes and returns its Text, or a
        /// fixed placeholder when the code is not a key.
        /// </summary>
        public string Type
        {
            get
            {
                if (Model.Instance.CompetitionTypes.ContainsKey(_type))
                {
                    return Model.Instance.CompetitionTypes[_type].Text;
                }

                return "unknown type";
            }
        }

        public string AgeGroup
        {
            get
            {
                if (Model.Instance.AgeGroups.ContainsKey(_ageGroup))
                {
                    return Model.Instance.AgeGroups[_ageGroup].Text;
                }

                return "unknown Age Group";
            }
        }

        /// <summary>
        /// Maps the raw age group code to a fixed export label without using the lookup tables, so
        /// any code not in this switch gives "-", even one known to Model.Instance.AgeGroups.
        /// </summary>
        public string ExportAgeGroupCode
        {
            get
            {
                switch (_ageGroup)
                {
                    case "A":
                        return "KIN I";

                    case "B":
                        return "KIN II";

                    case "C":
                        return "KIN I/II";

                    case "D":
                        return "JUN I";

                    case "E":
                        return "JUN II";

                    case "G":
                        return "JUG";

                    case "I":
                        return "HGR";

                    case "M":
                        return "HGR II";

                    case "N":
                        return "SEN I";

                    case "O":
                        return "SEN II";

                    case "P":
                        return "SEN III";

                    case "S":
                        return "SEN IV";

                    case "Q":
                        return "SEN";

                    default:
                        return "-";
                }
            }
        }

        /// <summary>
        /// Same lookup as AgeGroup but returns the entry's Code, and "-" rather than a placeholder
        /// sentence when the code is unknown.
        /// </summary>
        public string AgeGroupGerman
        {
            get
            {
                if (Model.Instance.AgeGroups.ContainsKey(_ageGroup))
                {
                    return Model.Instance.AgeGroups[_ageGroup].Code;
                }

                return "-";
            }
        }

        public string StartClass
        {
            get
            {
                if (Model.Instance.StartClasses.ContainsKey(_startClass))
                {
                    return Model.Instance.StartClasses[_startClass].Text;
                }

                return "unknown start class";
            }
        }

        public string StartClassGerman
        {
            get
            {
                if (Model.Instance.StartClasses.ContainsKey(_startClass))
                {
                    return Model.Instance.StartClasses[_startClass].Code;
                }

                return "-";
            }
        }

        public string Section
        {
            get
            {
                if (Model.Instance.Sections.ContainsKey(_section))
                {
                    return Model.Instance.Sections[_section].Text;
                }

                return "unknown section";
            }
        }

        public int Stars { get; set; }
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Filled by LoadData in file order: first round, optional redance, further rounds, then
        /// the final.
        /// </summary>
        public List<Round> Rounds { get; set; }

        public List<OfficalWithRole> Judges { get; set; }

        public List<OfficalWithRole> Officals { get; set; }

        /// <summary>
        /// Dance names in file order; the n-th line of a round file and the n-th mark of a judge
        /// belong to the n-th dance here.
        /// </summary>
        public List<string> Dances { get; set; }

        /// <summary>
        /// Start-list entries whose couple exists in Model.Instance.Couples; replaced on every
        /// LoadStartlist call.
        /// </summary>
        public List<Competitor> Couples { get; set; }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, so setting the same value
        /// again notifies nobody.
        /// </summary>
        public bool TransmitToWDSF
        {
            get
            {
                return _transmit;
            }

            set
            {
                if (_transmit != value)
                {
                    _transmit = value;
                    RaiseEvent("TransmitToWDSF");
                }
            }
        }

        /// <summary>
        /// Creates a competition with only its Id; all lists stay null until LoadData or the caller
        /// sets them.
        /// </summary>
        public Competition(int id)
        {
            Id = id;
        }

        /// <summary>
        /// Reads fields 1, 2, 3, 5, 6, 9, 20 and 24 of the row, so data needs at least 25 entries.
        /// A blank start time falls back to the current time, while DateTime.Parse throws on any
        /// other unreadable text.
        /// </summary>
        public Competition(int id, string[] data, string dataPath)
        {
            Id = id;
            Title = data[1];
            if (data[20] != "")
            {
                StartTime = DateTime.Parse(data[20]);
            }
            else
            {
                StartTime = DateTime.Now;
            }

            WDSF_Id = data[24];
            _type = data[2];
            _ageGroup = data[5];
            _startClass = data[6];
            _section = data[3];
            _dataPath = dataPath;

            // Stars stays 0 when field 9 is not an integer, because TryParse writes 0 on failure.
            int stars = 0;
            int.TryParse(data[9], out stars);
            Stars = stars;

            // A blank title is built from the resolved texts, so the lookup tables in
            // Model.Instance must already be loaded; with unknown codes this gives "unknown type
            // unknown Age Group unknown section".
            if (string.IsNullOrWhiteSpace(Title))
            {
                Title = Type + " " + AgeGroup + " " + Section;
            }
        }

        /// <summary>
        /// Order matters: dances come first because LoadRound copies them and keys each line by
        /// dance; the start list must precede markings and rounds, which look up competitors by
        /// couple id; Rounds must exist before LoadRound and LoadFinale append to it; LoadState
        /// must run before the final check below.
        /// </summary>
        public void LoadData()
        {
            LoadDances();
            LoadOfficials();

            Rounds = new List<Round>();

            LoadState();
            LoadStartlist();
            LoadMarkings();

            LoadAllowedState();

            // The first-round file is always tried; LoadRound returns false without adding a round
            // when it is missing.
            string competitionRound1 = string.Format(_dataPath + "\\{0:0000}RlV1.dat", Id);
            LoadRound(competitionRound1, "1. Round", RoundType.Qualification, "1");

            // A second V file is read as the redance, with the short name "R".
            string competitionRound2 = string.Format(_dataPath + "\\{0:0000}RlV2.dat", Id);
            if (File.Exists(competitionRound2))
            {
                LoadRound(competitionRound2, "Redance", RoundType.Redance, "R");
            }

            // Further rounds come from Z files numbered from 1 and are named one higher, so Z1
            // becomes "2. Round" and Z2 "3. Round"; the loop stops at the first missing number and
            // reads at most Z199.
            for (int i = 1; i < 200; i++)
            {
                competitionRound2 = string.Format(_dataPath + "\\{0:0000}RlZ{1}.dat", Id, i);
                if (!LoadRound(competitionRound2, (i + 1) + ". Round", RoundType.Qualification, (i + 1).ToString()))
                {
                    break;
                }
            }

            // The final is not read from a round file but derived from the start list, and only
            // when LoadState has reported a final or finished competition.
            if (State == "Finale" || State == "Finished" || State == "Final")
            {
                LoadFinale();
            }
        }

        /// <summary>
        /// Reads only the first line of the control file; fields 8 and 10 count as true only when
        /// they equal ".T." exactly. A missing file leaves both flags as they were.
        /// </summary>
        public void LoadAllowedState()
        {
            var filename = string.Format(_dataPath + "\\{0:0000}TdCtrl.dat", Id);
            if (!File.Exists(filename))
            {
                return;
            }

            var str = new StreamReader(filename);
            var data = Model.TPSSplitter(str.ReadLine());
            this.CheckinAllowed = data[8] == ".T.";
            this.TPSAllowed = data[10] == ".T.";
            str.Close();
        }

        /// <summary>
        /// Builds Couples with one competitor per line whose field 0 matches a known couple id;
        /// lines for unknown couples are skipped. Each match also adds this competition to that
        /// couple's Competitions.
        /// </summary>
        private void LoadStartlist()
        {
            Couples = new List<Competitor>();
            string filename = string.Format(_dataPath + "\\{0:0000}Sl.dat", Id);
            if (!File.Exists(filename))
            {
                return;
            }
            var str = new StreamReader(filename, Encoding.UTF7);
            while (!str.EndOfStream)
            {
                var line = str.ReadLine();
                string[] data = Model.TPSSplitter(line);
                int cid = int.Parse(data[0]);
                Couple couple;
                if ((couple = Model.Instance.Couples.SingleOrDefault(c => c.Id == cid)) != null)
                {
                    // cut trailing ';'
                    data[13] = data[13].EndsWith(";") ? data[13].Substring(0, data[13].Length - 1) : data[13];
                    data[14] = data[14].EndsWith(";") ? data[14].Substring(0, data[14].Length - 1) : data[14];
                    // Because RawData is this same array, the trimmed place fields are what
                    // SaveStartList writes back; an empty place field becomes 0 here.
                    var competitor = new Competitor
                    {
                        Couple = couple,
                        Number = int.Parse(data[1]),
                        Star = int.Parse(data[7]),
                        Competition = this,
                        PlaceFrom = data[13] != "" ? int.Parse(data[13]) : 0,
                        PlaceTo = data[14] != "" ? int.Parse(data[14]) : 0,
                        LastRound = data[9] + data[10],
                        RawData = data
                    };
                    couple.Competitions.Add(this);

                    // LastRound joins fields 9 and 10 and is reduced to a round key matching the
                    // Results keys: text starting with a space or holding no ';' gives "", "V"
                    // gives "1", "E" gives "F", otherwise the number after the first ';' plus one,
                    // so "Z;3;" splits into "Z", "3", "" and gives "4".
                    string[] round = competitor.LastRound.Split(new[] { ';' });
                    if (competitor.LastRound.StartsWith(" ") || round.Length < 2)
                    {
                        competitor.LastRound = "";
                    }
                    else if (round[0] == "V")
                    {
                        competitor.LastRound = "1";
                    }
                    else if (round[0] == "E")
                    {
                        competitor.LastRound = "F";
                    }
                    else
                    {
                        int i = 0;
                        if (int.TryParse(round[1], out i))
                        {
                            competitor.LastRound = (i + 1).ToString();
                        }
                        else
                        {
                            competitor.LastRound = "";
                        }
                    }

                    // Field 6 holds the attendance code, and SaveStartList writes the same three
                    // codes back; any other code leaves State untouched.
                    switch (data[6])
                    {
                        case "-":
                            competitor.State = CoupleState.Dancing;
                            break;

                        case "E":
                            competitor.State = CoupleState.Excused;
                            break;
                        case "F":
                            competitor.State = CoupleState.Missing;
                            break;
                    }

                    Couples.Add(competitor);
                }
            }

            str.Close();
        }

        /// <summary>
        /// Overwrites the start list ordered by start number, rebuilding each line from RawData
        /// with ';' after every field. Only field 6 is replaced, by the code for the current State,
        /// so check-in changes reach the file while the other fields are echoed.
        /// </summary>
        public void SaveStartList()
        {
            var filename = string.Format(_dataPath + "\\{0:0000}Sl.dat", Id);

            // The start list is read as UTF-7, which gives each byte above 127 as the character of
            // the same number; Latin-1 writes such a character back as that byte, so that accented
            // letters are kept.
            var str = new StreamWriter(filename, false, Encoding.GetEncoding("iso-8859-1"));
            foreach (var o in Couples.OrderBy(c => c.Number))
            {
                // The empty field after a row's closing ';' is not written again, so that a row
                // keeps its number of fields.
                var count = o.RawData.Last() == "" ? o.RawData.Count() - 1 : o.RawData.Count();
                for (int i = 0; i < count; i++)
                {
                    if (i == 6)
                    {
                        switch (o.State)
                        {
                            case CoupleState.Dancing:
                                str.Write("-;");
                                break;

                            case CoupleState.Excused:
                                str.Write("E;");
                                break;
                            case CoupleState.Missing:
                                str.Write("F;");
                                break;
                        }  
                    } 
                    else
                    {
                        string value;
                        // Blank or whitespace-only fields are written as a quoted empty string
                        // rather than as their original text.
                        value = string.IsNullOrWhiteSpace(o.RawData[i]) ? "\"\";" : o.RawData[i] + ";";
                        // A field holding ';' is quoted, as TPS writes it, so that it is read
                        // back as one field.
                        if (o.RawData[i].Contains(";"))
                        {
                            value = "\"" + o.RawData[i] + "\";";
                        }
                        str.Write(value);
                    }
                }
                str.WriteLine("");
            }

            str.Close();

            // After the start list is closed, a touch file named with the Id and this machine's
            // name is overwritten with the current time and the machine name, marking that this
            // machine changed the list.
            var touchFile = new StreamWriter(string.Format(_dataPath + "\\Touch.TuStl.{0:0000}.{1}.dat", Id, Environment.MachineName), false, Encoding.ASCII);
            touchFile.WriteLine("\"{0}\";{1}", DateTime.Now.ToString(), Environment.MachineName);
            touchFile.Close();
        }

        /// <summary>
        /// Builds the final from the start list: a couple qualifies when field 9 starts with "E",
        /// is empty or equals " ;", and field 6 is "-", the dancing code. Couples are looked up in
        /// Couples, so LoadStartlist must have run; unlike rounds from LoadRound, this round's
        /// Couples and Dances stay unset.
        /// </summary>
        private void LoadFinale()
        {
            var filename = string.Format(_dataPath + "\\{0:0000}Sl.dat", Id);
            var str = new StreamReader(filename, Encoding.UTF7);
            var roundData = new Round();
            roundData.Title = "Final";
            roundData.Type = RoundType.Final;
            roundData.Qualified = new List<Competitor>();
            roundData.Id = Guid.NewGuid();
            roundData.Competition = this;
            roundData.WDSF_Name = "F";
            while (!str.EndOfStream)
            {
                var data = Model.TPSSplitter(str.ReadLine());
                if (data[9].StartsWith("E") || data[9].Equals("") || data[9] == " ;")
                {
                    if (data[6] == "-")
                    {
                        int qid = int.Parse(data[0]);
                        roundData.Qualified.Add(Couples.SingleOrDefault(c => c.Couple.Id == qid));
                    }
                }
            }

            str.Close();
            this.Rounds.Add(roundData);
        }

        /// <summary>
        /// Keeps the last two lines of the state file and uses the last one unless it is empty, so
        /// a trailing blank line does not hide the state. Field 1 picks the state; "Z" reads field
        /// 2 and adds one, so "2" gives "3. Round", matching the names LoadRound uses. An
        /// unrecognised code leaves State as it was.
        /// </summary>
        private void LoadState()
        {
            string filename = string.Format(_dataPath + "\\{0:0000}Ckp.dat", Id);
            if (!File.Exists(filename))
            {
                State = "";
                return;
            }

            var str = new StreamReader(filename, Encoding.UTF7);

            ////// handle dirty data...
            var line = "";
            var lastLine = "";
            while (!str.EndOfStream)
            {
                lastLine = line;
                line = str.ReadLine();
            }

            str.Close();

            if (line == "")
            {
                line = lastLine;
            }

            var data = Model.TPSSplitter(line);
            // A line with fewer than two fields counts as no state at all.
            if (data.Length < 2)
            {
                State = "";
                return;
            }

            switch (data[1])
            {
                case "V":
                    State = "1. Round";
                    break;

                case "Z":
                    int next = int.Parse(data[2]);
                    State = (next + 1) + ". Round";
                    break;

                case "E":
                    State = "Final";
                    break;

                case "#":
                    State = "Finished";
                    break;
            }
        }

        /// <summary>
        /// Collects field 0 of each line as a dance name in file order; without the file the list
        /// stays empty.
        /// </summary>
        private void LoadDances()
        {
            Dances = new List<string>();

            string filename = string.Format(_dataPath + "\\{0:0000}Tanz.dat", Id);
            if (!File.Exists(filename))
            {
                return;
            }

            var str = new StreamReader(filename, Encoding.UTF7);

            while (!str.EndOfStream)
            {
                var data = Model.TPSSplitter(str.ReadLine());
                Dances.Add(data[0]);
            }

            str.Close();
        }

        /// <summary>
        /// Returns false without touching Rounds when the file is missing, which is what ends the Z
        /// loop in LoadData; otherwise the round is added to Rounds before its file is read.
        /// </summary>
        private bool LoadRound(string filename, string roundname, RoundType type, string WDSF_Name)
        {
            if (!File.Exists(filename))
            {
                return false;
            }

            var roundData = new Round();
            roundData.Type = type;
            roundData.Title = roundname;
            roundData.Couples = new Dictionary<string, List<List<Competitor>>>();
            roundData.Dances = new List<string>();
            roundData.Id = Guid.NewGuid();
            roundData.Qualified = new List<Competitor>();
            roundData.Competition = this;
            roundData.WDSF_Name = WDSF_Name;
            Rounds.Add(roundData);

            foreach (string s in Dances)
            {
                roundData.Dances.Add(s);
            }

            var str = new StreamReader(filename, Encoding.UTF7);
            {
                // Line i of the file belongs to dance Dances[i]. Field 0 is a group count, and
                // each of the following fields holds the couple ids of one group, split again with
                // empty ids skipped; if field 0 is 2, fields 1 and 2 become two groups for that
                // dance.
                int i = 0;
                while (!str.EndOfStream)
                {
                    var dance = new List<List<Competitor>>();
                    roundData.Couples.Add(Dances[i], dance);
                    var data = Model.TPSSplitter(str.ReadLine());
                    int count = int.Parse(data[0]);
                    for (int x = 1; x <= count; x++)
                    {
                        var pairdata = Model.TPSSplitter(data[x]);
                        var competitorDance = new List<Competitor>();
                        dance.Add(competitorDance);
                        foreach (var p in pairdata)
                        {
                            if (!string.IsNullOrEmpty(p))
                            {
                                int cid = int.Parse(p);
                                Competitor competitor;
                                // Couple ids are resolved through Couples; Qualified collects each
                                // competitor once, in order of first appearance across all dances
                                // and groups.
                                competitorDance.Add(competitor = Couples.SingleOrDefault(c => c.Couple.Id == cid));
                                if (!roundData.Qualified.Contains(competitor))
                                {
                                    roundData.Qualified.Add(competitor);
                                }
                            }
                        }
                    }

                    i++;
                }

                str.Close();
                return true;
            }
        }

        /// <summary>
        /// Judges come only from rows of the Wr file whose field 1 is "WR"; every row of the Fo
        /// file becomes an official, with its role code translated and an unknown code giving an
        /// empty role. Officials are matched by Sign in Model.Instance.Officals, giving null when
        /// no sign matches, and SingleOrDefault throws if two share a sign.
        /// </summary>
        private void LoadOfficials()
        {
            Judges = new List<OfficalWithRole>();
            Officals = new List<OfficalWithRole>();
            string filename = string.Format(_dataPath + "\\{0:0000}Wr.dat", Id);
            if (File.Exists(filename))
            {
                var str = new StreamReader(filename, Encoding.UTF7);
                while (!str.EndOfStream)
                {
                    var data = Model.TPSSplitter(str.ReadLine());
                    if (data[1] == "WR")
                    {
                        var offical = Model.Instance.Officals.SingleOrDefault(o => o.Sign == data[0]);
                        Judges.Add(new OfficalWithRole { Offical = offical, Role = "Adjudicator" });
                    }
                }

                str.Close();
            }

            filename = string.Format(_dataPath + "\\{0:0000}Fo.dat", Id);
            if (!File.Exists(filename))
            {
                return;
            }

            var reader = new StreamReader(filename, Encoding.UTF7);
            {
                while (!reader.EndOfStream)
                {
                    var data = Model.TPSSplitter(reader.ReadLine());
                    var offical = Model.Instance.Officals.SingleOrDefault(o => o.Sign == data[0]);
                    string role = "";
                    switch (data[1])
                    {
                        case "CM":
                            role = "Chairman";
                            break;

                        case "BS":
                            role = "Associate";
                            break;

                        case "TL":
                            role = "Speaker";
                            break;

                        case "PR":
                            role = "Scrutineer";
                            break;
                    }

                    Officals.Add(new OfficalWithRole { Offical = offical, Role = role });
                }

                reader.Close();
            }
        }

        /// <summary>
        /// Passes the whole raw line, not the split fields, to SetMarks under the given round key;
        /// lines whose couple id is not in Couples are ignored.
        /// </summary>
        private void LoadMarkings(string file, string round)
        {
            var str = new StreamReader(file, Encoding.UTF7);

            while (!str.EndOfStream)
            {
                var line = str.ReadLine();
                var data = Model.TPSSplitter(line);

                int cid = int.Parse(data[0]);
                var competitor = Couples.FirstOrDefault(c => c.Couple.Id == cid);

                if (competitor != null)
                {
                    competitor.SetMarks(line, round);
                }
            }

            str.Close();
        }

        /// <summary>
        /// Round keys match those of LoadData and LastRound: V1 is "1", V2 is "R", Z files give "2"
        /// upwards, stopping at the first gap and at most Z19, and E1 is "F".
        /// </summary>
        private void LoadMarkings()
        {
            string filename = string.Format(_dataPath + "\\{0:0000}WtV1.dat", Id);
            if (File.Exists(filename))
            {
                LoadMarkings(filename, "1");
            }

            filename = string.Format(_dataPath + "\\{0:0000}WtV2.dat", Id);
            if (File.Exists(filename))
            {
                LoadMarkings(filename, "R");
            }

            for (int i = 1; i < 20; i++)
            {
                filename = string.Format(_dataPath + "\\{0:0000}WtZ{1}.dat", Id, i);
                if (!File.Exists(filename))
                {
                    break;
                }

                LoadMarkings(filename, (i + 1).ToString());
            }

            filename = string.Format(_dataPath + "\\{0:0000}WtE1.dat", Id);
            if (File.Exists(filename))
            {
                LoadMarkings(filename, "F");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies only when at least one listener is attached.
        /// </summary>
        protected void RaiseEvent(string Property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(Property));
            }
        }
    }
}
